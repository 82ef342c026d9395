/*
 * Holds header lines as parallel key and value arrays in insertion order, and reads or writes them
 * in HTTP header form. parseFrom stores a line that has no leading name and colon, such as a
 * status line, with a null key, so getValue(0) returns that whole line. writeTo skips entries with
 * null keys.
 */
using System;
using System.Text;
using System.IO;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.Protocol
{
	public class HTTPHeader
	{
		private string[] keys;
		private string[] values;
		private int numKeys;
		
		public HTTPHeader()
		{
			numKeys = 0;
			realloc();
		}
		
		
		public void add(string key, string value)
		{
			realloc();
			
			keys[numKeys] = key;
			values[numKeys] = value;
			numKeys++;
		}

		public string getValue(int num)
		{
			if (num < 0 || num >= numKeys)
				return null;
			
			return values[num];
		}

		
		public void writeTo(Stream os)
		{
			StringBuilder sb = new StringBuilder();
			
			for (int i = 0; i < keys.Length; i++) 
			{
				if (keys[i] != null) 
				{
					sb.Length = 0;
					sb.Append(keys[i]);
					// A null value writes the key with no colon.
					sb.Append(values[i]==null ? "" : ": " + values[i]);
					sb.Append("\r\n");

					byte[] bytes = Utils.GetBytes(sb.ToString());
					os.Write(bytes, 0, bytes.Length);
				}
			}
			
			os.WriteByte((byte)13);
			os.WriteByte((byte)10);
			
			os.Flush();
		}

		public  void parseFrom(Stream Is)
		{
			if (Is == null)
				return;
			
			char[] line = new char[16];
			
			int ch = Is.ReadByte();
			
			while (ch != '\r' && ch != '\n' && ch >= 0) 
			{
				int index = 0;
				int colon = -1;
				// first_ws stays true until whitespace or a colon is seen, so only a colon inside
				// the first unbroken word marks a field name.
				bool first_ws = ch > ' ';
				line[index++] = (char)ch;

				int c;
				bool lineDone = false;
				
				while ((c = Is.ReadByte()) >= 0) 
				{
					switch (c) 
					{
						// ascii HT, space
						case (0x09):
							c = (int)' ';
							break;
						case (int)' ':
							first_ws = false;
							break;

						// ascii CR, LF
						case 10: 
						case 13:
							// After CR LF one extra CR is consumed. A following line that starts
							// with space or tab is a folded continuation and joins the current
							// line as a single space.
							ch = Is.ReadByte();
							if (c == 13 && ch == 10)
							{
								ch = Is.ReadByte();
								if (ch == 13)
									ch = Is.ReadByte();
							}
							// a line starting with whitespace continues the field
							if (ch == 13 || ch == 10 || ch > ' ')
								lineDone = true;
							else
								c = (int)' ';
							break;

						// ascii VT, FF
						case 11: case 12:
							break;

						// ascii ':'
						case 58:
							if (first_ws && index > 0)
								colon = index;
							first_ws = false;
							break;

						default:
							break;
					}

					if (lineDone)
						break;
					
					if (index >= line.Length)
					{
						char[] bigger = new char[line.Length * 2];
						Array.Copy(line,0,bigger,0,index);
						line = bigger;
					}
					
					line[index++] = (char)c;
				}
				
				if (!lineDone)
					ch = -1;
				
				// Trailing whitespace is trimmed. Example: 'Content-Type: text/html' gives name
				// 'Content-Type' and value 'text/html', with the colon and the spaces after it
				// skipped.
				while (index > 0 && line[index - 1] <= ' ')
					index--;
				
				string name;
				if (colon <= 0)
				{
					name = null;
					colon = 0;
				}
				else 
				{
					name = new String(line, 0, colon);
					if (colon < index && line[colon] == ':')
						colon++;
					
					while (colon < index &&  line[colon] <= ' ')
						colon++;
				}

				string value;
				if (colon >= index)
				{
					value = "";
				}
				else
				{
					value = new String(line, colon, index - colon);
				}
				
				add(name,value);
			}
		}
		
		/// <summary>
		/// Grows both arrays to numKeys + 8 when full: the constructor's call gives 8 slots, and
		/// the ninth add grows them to 16.
		/// </summary>
		private void realloc()
		{
			if (keys == null || numKeys >= keys.Length)
			{
				string[] newKeys = new string[numKeys + 8];
				string[] newValues = new string[numKeys + 8];

				if (keys != null)
				{
					Array.Copy(keys, 0, newKeys, 0, numKeys);
				}
				
				if (values != null)
				{
					Array.Copy(values, 0, newValues, 0, numKeys);
				}
				
				keys = newKeys;
				values = newValues;
			}
		}

	}
}
