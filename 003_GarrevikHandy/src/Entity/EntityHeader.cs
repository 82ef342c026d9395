/*
 * Parses the start of an entity file in this order: a four-byte big-endian magic number that must
 * match MAGIC, a zero-terminated encoding name with one char per byte, a two-byte big-endian
 * stream count, and then that many stream headers. The stream is left positioned at the first
 * element's data.
 */
using System;
using System.IO;
using System.Text;

namespace Garrevik.Handy.Entity
{
	

	public class EntityHeader
	{
		private const int MAGIC = 0x45545459;

		private string encoding;
		StreamHeader[] streamHeader;

		public EntityHeader(System.IO.Stream stream)
		{
		    int magic = EntityReader.readInt(stream);
			
			
			if (magic != MAGIC)
			{
                throw new System.Exception("Invalid magic number");
			}
			StringBuilder buf = new StringBuilder();
			int tmp;
			while ((tmp=stream.ReadByte()) != 0)
				buf.Append((char)tmp);
            encoding = buf.ToString();

			int msb = stream.ReadByte();
			int lsb = stream.ReadByte();
			int nStreams = msb<<8|lsb;

			streamHeader = new StreamHeader[nStreams];
			for (int i = 0; i < nStreams; i++)
				streamHeader[i] = new StreamHeader(stream);
		}
		
		public string getEncoding()
		{
			return encoding;
		}
		
		public int getStreamsCount()
		{
			return streamHeader.Length;
		}
		
		public StreamHeader getStreamHeader(int i)
		{
			return streamHeader[i];
		}
	}
}
