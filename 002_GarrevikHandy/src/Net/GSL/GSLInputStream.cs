/*
 * Reads through the stream given to setInputStream, which must be called first; when that stream
 * is an InputRecord with nothing available, readMessage runs before the read.
 */
using System.Net.Sockets;
using System.IO;

using Garrevik.Handy.Security.Gost;

namespace Garrevik.Handy.Net.GSL
{
	/// <summary>
	/// Decrypted input stream from Gw socket.
	/// </summary>
	public class GSLInputStream : AbstractReadonlyStream
	{
		private Stream baseStream;

		public void setInputStream(Stream stream)
		{
			this.baseStream = stream;
		}

		public override int Read(byte[] b, int off, int len)
		{
			if (baseStream is InputRecord)
			{
				InputRecord ir = (InputRecord) baseStream;
				if (ir.Available() <= 0)
				{
					ir.readMessage();
				}
			}
			return (baseStream.Read(b, off, len));			
		}

		public override void Close()
		{
			baseStream.Close();
		}
	}
}
