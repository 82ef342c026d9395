/*
 * Forwards every write, single-byte write, flush and close unchanged to the stream set by
 * setOutputStream, which must be called before any other member is used.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace Garrevik.Handy.Net.GSL
{
	/// <summary>
	/// Encrypted output to socket stream.
	/// </summary>
	public class GSLOutputStream : AbstractWriteonlyStream
	{
		private Stream baseStream;

		public void setOutputStream(Stream stream)
		{
			this.baseStream = stream;
		}

		public override void WriteByte(Byte b)
		{
			baseStream.WriteByte(b);
		}

		public override void Write(Byte[] b, Int32 off, Int32 len)
		{
			baseStream.Write(b, off ,len);
		}

		public override void Flush()
		{
			baseStream.Flush();
		}

		public override void Close()
		{
			baseStream.Close();
		}
	}
}
