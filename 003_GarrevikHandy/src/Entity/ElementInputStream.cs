/*
 * Exposes one element of an entity file as a read-only stream bounded to the element's declared
 * byte size. It sits on top of a shared underlying stream that holds every element back to back.
 * Reads are capped so the caller cannot run into the next element. Seeking, writing, flushing and
 * setting the length all throw.
 */
using System;
using System.IO;

namespace Garrevik.Handy.Entity
{

    public class ElementInputStream : System.IO.Stream
    {
        Stream stream;
        int limit;
        int bytesRead;

        public ElementInputStream(Stream input, int limit)
        {
            this.limit = limit;
            stream = input;
        }

        /// <summary>
        /// Readers such as StreamReader close their stream when disposed. Dropping the reference
        /// here instead of closing it keeps the shared entity stream open for the elements that
        /// follow.
        /// </summary>
        public override void Close()
        {
            stream = null;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        {
            throw new System.IO.IOException("flush not supported");
        }

        public override long Length
        {
            get
            {
                return limit;
            }
        }

        public override long Position
        {
            get
            {
                return bytesRead;
            }
            set { throw new System.Exception("The method or operation is not implemented."); }
        }

        public override int Read(byte[] b, int off, int len)
        {
            if (bytesRead == limit)
                return 0;
            // Example: with a limit of 100 and 90 bytes already read, a request for 8192 bytes
            // becomes a request for 10. Once 100 bytes are read, every call returns 0.
            if (bytesRead + len > limit)
            {
                len = limit - bytesRead;
            }

            int count = stream.Read(b, off, len);
            // If the underlying stream ends before the declared size is reached, this throws
            // instead of returning 0, so a truncated file fails rather than yielding a short
            // element.
            if (count == 0)
            {
                throw new System.Exception("EOF!");
            }
            bytesRead += count;
            return count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override void SetLength(long value)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
