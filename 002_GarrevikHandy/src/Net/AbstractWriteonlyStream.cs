/*
 * Base for streams that can only be written: CanWrite is true and CanRead and CanSeek false, while
 * Read, Length, Position, SetLength and Seek throw a plain Exception. Subclasses must supply
 * Write, and since Flush is left open here and Stream declares it abstract, they must supply Flush
 * too.
 */
using System;
using System.IO;

namespace Garrevik.Handy.Net
{
	public abstract class AbstractWriteonlyStream : Stream
	{
		public AbstractWriteonlyStream()
		{
		}

		public sealed override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public sealed override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public sealed override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public sealed override long Length
		{
			get
			{
				throw new Exception("Not supported in writeonly stream");
			}
		}

		public sealed override long Position
		{
			get
			{
				throw new Exception("Not supported in writeonly stream");
			}
			set
			{
				throw new Exception("Not supported in writeonly stream");
			}
		}

		public sealed override int Read(byte[] buffer, int offset, int count)
		{
			throw new Exception("Not supported in writeonly stream");
		}

		public sealed override void SetLength(long value)
		{
			throw new Exception("Not supported in writeonly stream");
		}

		public sealed override long Seek(long offset, SeekOrigin origin)
		{
			throw new Exception("Not supported in writeonly stream");
		}

		public abstract override void Write(byte[] buffer, int offset, int count);
	}
}
