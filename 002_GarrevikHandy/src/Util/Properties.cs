using System;
using System.IO;
using System.Collections;
using System.Text;

namespace Garrevik.Handy.Util
{
	/// <summary>
	/// Reads and writes name-value pairs in the properties file format.
	/// </summary>
	public class Properties
	{
		private Properties()
		{

		}

		private const string whiteSpaceChars = " \t\r\n\f";

		private const string strictKeyValueSeparators = "=:";

		private const string keyValueSeparators = "=: \t\r\n\f";

		private const string specialSaveChars = "=: \t\r\n\f#!";

		/// <summary> Reads a property list (name=value pairs) from a stream.
		/// </summary>
		/// <param name="inStream">the stream containing the property list to be read
		/// </param>
		/// <returns> the table of name-value pairs read from the stream
		/// </returns>
		public static Hashtable Load(Stream inStream)
		{
			Hashtable result = new Hashtable();
			StreamReader reader =new StreamReader(inStream,Encoding.GetEncoding(1251));
			while (true)
			{
				// Get next line
				string line = reader.ReadLine();
				if (line == null)
					return result;

				if (line.Length > 0)
				{
					// Find start of key
					int len = line.Length;
					int keyStart = 0;
					for (; keyStart < len; keyStart++)
						if (whiteSpaceChars.IndexOf(line[keyStart]) == - 1)
							break;
						
					// Blank lines are ignored
					if (keyStart == len)
						continue;

						
					// Continue lines that end in slashes if they are not comments
					char firstChar = line[keyStart];
					if ((firstChar != '#') && (firstChar != '!'))
					{
						while (continueLine(line))
						{
							string nextLine = reader.ReadLine();
							if (nextLine == null)
								nextLine = "";
							string loppedLine = line.Substring(0, len - 1);
							// Advance beyond whitespace on new line
							int startIndex = 0;
							for (; startIndex < nextLine.Length; startIndex++)
								if (whiteSpaceChars.IndexOf(nextLine[startIndex]) == - 1)
									break;
							nextLine = nextLine.Substring(startIndex, nextLine.Length - startIndex);
							line = loppedLine + nextLine;
							len = line.Length;
						}							
							
						// Find separation between key and value
						int separatorIndex = keyStart;
						for (; separatorIndex < len; separatorIndex++)
						{
							char currentChar = line[separatorIndex];
							if (currentChar == '\\')
								separatorIndex++;
							else if (keyValueSeparators.IndexOf(currentChar) != - 1)
								break;
						}
						
						// Skip over whitespace before separator
						int valueIndex = separatorIndex;
						for (; valueIndex < len; valueIndex++)
							if (whiteSpaceChars.IndexOf(line[valueIndex]) == - 1)
								break;
						
						// Skip over one non whitespace key value separators if any
						if (valueIndex < len)
							if (strictKeyValueSeparators.IndexOf(line[valueIndex]) != - 1)
								valueIndex++;
						
						// Skip over white space after other separators if any
						while (valueIndex < len)
						{
							if (whiteSpaceChars.IndexOf(line[valueIndex]) == - 1)
								break;
							valueIndex++;
						}
						
						string key = line.Substring(keyStart, (separatorIndex) - (keyStart));
						string value = (separatorIndex < len)?line.Substring(valueIndex, (len) - (valueIndex)):"";
							
						// Convert then store key and value
						key = loadConvert(key);
						value = loadConvert(value);
						result[key] = value;
					}
				}
			}
		}
		/*
		* Converts encoded \\uxxxx to unicode chars
		* and changes special saved chars to their original forms
		*/
		private static string loadConvert(string theString)
		{
			char aChar;
			int len = theString.Length;
			StringBuilder outBuffer = new StringBuilder(len);
			
			for (int x = 0; x < len; )
			{
				aChar = theString[x++];
				if (aChar == '\\')
				{
					aChar = theString[x++];
					if (aChar == 'u')
					{
						// Read the xxxx
						int value = 0;
						for (int i = 0; i < 4; i++)
						{
							aChar = theString[x++];
							switch (aChar)
							{
								
								case '0':
								case '1':
								case '2':
								case '3':
								case '4':
								case '5':
								case '6':
								case '7':
								case '8':
								case '9':
									value = (value << 4) + aChar - '0';
									break;
								
								case 'a':
								case 'b':
								case 'c':
								case 'd':
								case 'e':
								case 'f':
									value = (value << 4) + 10 + aChar - 'a';
									break;
								
								case 'A':
								case 'B':
								case 'C':
								case 'D':
								case 'E':
								case 'F':
									value = (value << 4) + 10 + aChar - 'A';
									break;
								
								default: 
									throw new System.ArgumentException("Malformed \\uxxxx encoding.");
								
							}
						}
						outBuffer.Append((char) value);
					}
					else
					{
						if (aChar == 't')
							aChar = '\t';
						else if (aChar == 'r')
							aChar = '\r';
						else if (aChar == 'n')
							aChar = '\n';
						else if (aChar == 'f')
							aChar = '\f';
						outBuffer.Append(aChar);
					}
				}
				else
					outBuffer.Append(aChar);
			}
			return outBuffer.ToString();
		}
		
		// Returns true if the given line is a line that must
		// be joined with the next line to form a complete line
		private static bool continueLine(string line)
		{
			int slashCount = 0;
			int index = line.Length - 1;
			while ((index >= 0) && (line[index--] == '\\'))
				slashCount++;
			return (slashCount%2 == 1);
		}
		
		/// <summary> Writes the key and element pairs of the table to the given output stream
		/// in a format that can be read back by the Load method.
		/// </summary>
		/// <param name="table">the name-value pairs to write
		/// </param>
		/// <param name="outStream">the stream to write into; may not be null.
		/// </param>
		public static void Save(Hashtable table, Stream outStream)
		{
			StreamWriter writer =new StreamWriter(outStream);
			foreach (string key in table.Keys)
			{
				string val = (string) table[key];
				StringBuilder sb = new StringBuilder();
				string escapedKey = SaveConvert(key, true);
				string escapedValue = SaveConvert(val, false);
				sb.Append(escapedKey);
				sb.Append("=");
				sb.Append(escapedValue);
				writer.WriteLine(sb.ToString());
				writer.Flush();
			}
		}
		
		/**
		* Converts unicodes to encoded \\uxxxx and escapes
		* special characters with a preceding slash
		*/
		private static string SaveConvert(string theString, bool escapeSpace)
		{
			int len = theString.Length;
			StringBuilder outBuffer = new StringBuilder(len*2);
			
			for (int x = 0; x < len; x++)
			{
				char oneChar = theString[x];
				switch (oneChar)
				{
					
					case ' ': 
						if ((x == 0) || escapeSpace)
							outBuffer.Append('\\');
						outBuffer.Append(' ');
						break;
					
					case '\\': 
						outBuffer.Append('\\');
						outBuffer.Append('\\');
						break;
					
					case '\t': 
						outBuffer.Append('\\');
						outBuffer.Append('t');
						break;
					
					case '\n': 
						outBuffer.Append('\\');
						outBuffer.Append('n');
						break;
					
					case '\r': 
						outBuffer.Append('\\');
						outBuffer.Append('r');
						break;
					
					case '\f': 
						outBuffer.Append('\\');
						outBuffer.Append('f');
						break;

					default: 						
						if ((oneChar < 0x0020) || (oneChar > 0x007e))
						{
							outBuffer.Append('\\');
							outBuffer.Append('u');
							outBuffer.Append(ToHex((oneChar >> 12) & 0xF));
							outBuffer.Append(ToHex((oneChar >> 8) & 0xF));
							outBuffer.Append(ToHex((oneChar >> 4) & 0xF));
							outBuffer.Append(ToHex((oneChar) & 0xF));
						}
						else
						{
							if (specialSaveChars.IndexOf(oneChar) != - 1)
								outBuffer.Append('\\');
							outBuffer.Append(oneChar);
						}
						continue;
					
				}
			}
			return outBuffer.ToString();
		}

		private static readonly char[] hexDigit = new char[]
							{
								'0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
								'A', 'B', 'C', 'D', 'E', 'F'
							};

		private static char ToHex(int nibble)
		{
			return hexDigit[(nibble & 0xF)];
		}
	}
}
