/*
 * Holds a protocol header as uppercase keys in a Hashtable and reads or writes it as lines ended
 * by '\n'. The lines are the encoding name, then any lines a subclass adds through writeExtensions
 * and parseExtensions, then KEY:value lines, then a blank line. Field text uses the named
 * encoding, which defaults to Windows-1251, and key order on output follows the Hashtable.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.Protocol
{
	public class IBTPHeader
	{
		const string DEFAULT_ENCODING = "Windows-1251";
		private String encoding = DEFAULT_ENCODING;
		private Hashtable header = new Hashtable();

		public IBTPHeader() { }

		public void setEncoding(string enc)
		{
			if (enc == null || enc.Length == 0)
			{
				this.encoding = DEFAULT_ENCODING;
				return;
			}
			this.encoding = enc;
		}


		public string getEncoding()
		{
			return encoding;
		}

		public void set(string key, string value)
		{
			// Keys are uppercased on both set and get, so lookups ignore case; a null value is
			// stored as empty.
			header[key.ToUpper()] = (value == null ? "" : value);
		}

		public string get(string key)
		{
			return (string)header[key.ToUpper()];
		}

		public ICollection keys()
		{
			return header.Keys;
		}

		public void writeTo(Stream os)
		{
			// first, write the encoding name
			byte[] bytes = Utils.GetBytes(encoding);
			os.Write(bytes, 0, bytes.Length);
			os.WriteByte((byte)'\n');

			// second, the contentLength and maybe more info for POST requests
			writeExtensions(os);

			// then, write header fields
			
            Encoding cdc = System.Text.Encoding.GetEncoding(encoding.ToUpper());
			
			foreach (string key in header.Keys)
			{
				string value = get(key);

				bytes = cdc.GetBytes(key);
				os.Write(bytes, 0, bytes.Length);

				os.WriteByte((byte)':');

				bytes = cdc.GetBytes(value);
				os.Write(bytes, 0, bytes.Length);

				os.WriteByte((byte)'\n');
			}
			os.WriteByte((byte)'\n');
			os.Flush();
		}

		protected virtual void writeExtensions(Stream os) { }

		public void parseFrom(Stream Is)
		{
			// firstly, read the encoding name and more info
			byte[] line = readLine(Is);

			// The encoding line is decoded with the encoding currently set; an empty line restores
			// the default.
			setEncoding(Encoding.GetEncoding(encoding).GetString(line, 0, line.Length));

			parseExtensions(Is);

			MemoryStream lineBuffer;

			while (true)
			{
				lineBuffer = new MemoryStream();
				int colon = readLine(Is, lineBuffer, ':');

				line = lineBuffer.ToArray();

				// A line without a colon ends parsing; this includes the blank terminator and the
				// end of the stream.
				if (colon == -1) 
				{
					return;
				}

				int valueStart = colon + 1;

				string key = Encoding.GetEncoding(encoding).GetString(line, 0, colon);
				// Everything after the first colon is the value, untrimmed. Example:
				// 'CONTENT-TYPE:text/xml' gives key 'CONTENT-TYPE' and value 'text/xml'.
				string value = Encoding.GetEncoding(encoding).GetString(line, valueStart, line.Length - valueStart);
				this.set(key, value);
			}
		}

		protected virtual void parseExtensions(Stream Is) { }

		protected byte[] readLine(Stream Is)
		{
			MemoryStream lineBuffer = new MemoryStream();
			readLine(Is, lineBuffer, '\0');
			return lineBuffer.ToArray();
		}


		
		private int readLine(Stream Is, MemoryStream lineBuffer, char delim)
		{
			int c;
			long colonPosition = -1;
			while ((c = Is.ReadByte()) >= 0)
			{
				if (c == '\n')
					break;

				if (c == delim && colonPosition == -1)
				{
					colonPosition = lineBuffer.Length;
				}

				lineBuffer.WriteByte((byte)c);
			}

			// Returns the buffer position of the first delimiter, or -1 if there is none; the '\n'
			// is dropped, but a '\r' would stay in the line.
			return (int)colonPosition;
		}		
	}
}
