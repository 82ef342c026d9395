/*
 * gzip streams over System.IO.Compression: GZipInputStream inflates what it reads from the stream
 * below; GZipOutputStream deflates what is written to it, and Finish writes the gzip trailer and
 * flushes the stream below while leaving it open for the rest of the exchange.
 */
using System.IO;
using System.IO.Compression;

namespace Garrevik.Handy.Util.Zip
{
	public class GZipInputStream : GZipStream
	{
		public GZipInputStream(Stream input) : base(input, CompressionMode.Decompress)
		{
		}
	}

	public class GZipOutputStream : GZipStream
	{
		private readonly Stream output;

		public GZipOutputStream(Stream output) : base(output, CompressionMode.Compress, true)
		{
			this.output = output;
		}

		public void Finish()
		{
			Dispose();
			output.Flush();
		}
	}
}
