/*
 * The raw byte streams of a GSL socket, under the handshake and the records: reads take what the
 * socket receives (0 at its end), writes send everything given.
 */
using System.Net.Sockets;

namespace Garrevik.Handy.Net.GSL
{
	public class SocketInputStream : AbstractReadonlyStream
	{
		private readonly GSLSocket socket;

		public SocketInputStream(GSLSocket socket)
		{
			this.socket = socket;
		}

		public int Available()
		{
			return socket.Available;
		}

		public override int Read(byte[] b, int off, int len)
		{
			return socket.Receive(b, off, len, SocketFlags.None);
		}
	}

	public class SocketOutputStream : AbstractWriteonlyStream
	{
		private readonly GSLSocket socket;

		public SocketOutputStream(GSLSocket socket)
		{
			this.socket = socket;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int sent = socket.Send(buffer, offset, count, SocketFlags.None);
				offset += sent;
				count -= sent;
			}
		}

		public override void Flush()
		{
		}
	}
}
