/*
 * Base for streams that can only be read: CanRead is fixed true and CanWrite and CanSeek false,
 * and Read is the one member a subclass must supply. Position always reports 0, while setting it,
 * Length, Write, Flush, SetLength and Seek all throw a plain Exception rather than
 * NotSupportedException.
 */
using System;
using System.IO;

namespace Garrevik.Handy.Net
{
	public abstract class AbstractReadonlyStream : Stream
	{
		public AbstractReadonlyStream()
		{
		}

		public sealed override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public sealed override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public sealed override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public sealed override long Position
		{
			get
			{
				return 0;
			}
			set
			{
				throw new Exception("Not supported in readonly stream");
			}
		}

		public sealed override long Length
		{
			get
			{
				throw new Exception("Not supported in readonly stream");
			}
		}

		public sealed override void Write(byte[] buffer, int offset, int count)
		{
			throw new Exception("Not supported in readonly stream");
		}

		/// <summary>
		/// Sealed, so no subclass can make Flush succeed, and any caller that flushes this stream
		/// gets an exception.
		/// </summary>
		public sealed override void Flush()
		{
			throw new Exception("Not supported in readonly stream");
		}

		public sealed override void SetLength(long value)
		{
			throw new Exception("Not supported in readonly stream");
		}

		public sealed override long Seek(long offset, SeekOrigin origin)
		{
			throw new Exception("Not supported in readonly stream");
		}

		public abstract override int Read(byte[] b, int off, int len);
	}
}
