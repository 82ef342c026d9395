/*
 * Converts between flat key=value text and Hashtables, and between signer lists and a tagged text
 * block. writeTo escapes newlines and backslashes and ends the block with an empty line. The two
 * readContent overloads undo that escaping and stop at that empty line or at end of input: one
 * reads chars from a StreamReader, the other raw bytes from a Stream. formatSigners and
 * parseSigners pair up the same way for SignerInfo lists.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using Garrevik.Handy.Document;

namespace Garrevik.Handy.Core
{
	internal class ContentUtils
	{
		/// <summary>
		/// Reads lines until an empty line or end of input. Each line is split at its first '=', so
		/// a value may hold '='. Lines without '=' are skipped, and a repeated key keeps its last
		/// value.
		/// </summary>
		static public Hashtable readContent(StreamReader r)
		{
			Hashtable content=new Hashtable();
			char[] cb=new char[80];
			int count;
			int c=r.Read();
			while(c!='\n' && c>=0)
			{
				count=0;
				while(c!='\n' && c>=0)
				{
					int nextChar=0;
					// A backslash followed by n becomes a newline, and a doubled backslash becomes
					// one backslash. After any other char the backslash is kept and that char is
					// read again as the next one, so backslash-t stays as two chars.
					if(c=='\\')
					{
					
						switch(c=r.Read())
						{
							case '\\':
								c='\\';
								nextChar=r.Read();
								break;
							case 'n':
								c='\n';
								nextChar=r.Read();
								break;
							default:
								nextChar=c;
								c='\\';
								break;
						}
					}
					else
						nextChar=r.Read();

					// The buffer starts at 80 chars and doubles whenever it fills, so a line of
					// any length fits.
					if(count>=cb.Length)
					{
						char[] tcb=new char[cb.Length*2];
						Array.Copy(cb,0,tcb,0,count);
						cb=tcb;
					}
					cb[count++]=(char)c;
					c=nextChar;
				}
				c=r.Read();
					

				string line=new String(cb,0,count);
				int i=line.IndexOf('=');
				if(i!=-1)
				{
					string key  =line.Substring(0,i);
					string value=line.Substring(i+1);
					content[key]=value;
				}
			}
			return content;
		}

		/// <summary>
		/// Writes each signer as g=, o=, t= and i= lines for sign level, owner, time and key id,
		/// followed by an empty line and the # that ends it for parseSigners. An empty list gives an
		/// empty string.
		/// </summary>
		static public string formatSigners(ArrayList signers)
		{
			StringBuilder sb=new StringBuilder();
			IEnumerator ie=signers.GetEnumerator();
			while(ie.MoveNext())
			{
				SignerInfo signer=(SignerInfo)ie.Current;
				sb.Append("g=");
				sb.Append(signer.getSignLevel());
				sb.Append("\n");
				sb.Append("o=");
				sb.Append(signer.getOwner());
				sb.Append("\n");
				sb.Append("t=");
				sb.Append(signer.getTime());
				sb.Append("\n");
				sb.Append("i=");
				sb.Append(signer.getKeyId());
				sb.Append("\n");
				sb.Append("\n");
				sb.Append("#");
			}

			return sb.ToString();

		}
		
		/// <summary>
		/// Tokens are compared with "#" and "\n", so the delimiters come back as tokens: newlines
		/// are skipped and # ends the current signer. Every other token must hold '='. Its first
		/// char is the tag and the text after the first '=' is the value. Tag p is ignored, and any
		/// other unknown tag throws ArgumentException. An empty string gives an empty list.
		/// </summary>
		static public ArrayList parseSigners(string signs)
		{
			ArrayList signers=new ArrayList();
			Util.StringTokenizer st = new Util.StringTokenizer(signs,"\n#",true);
			while(st.hasMoreTokens())
			{
				SignerInfo signer=new SignerInfo();
				while(st.hasMoreTokens())
				{
					string line=st.nextToken();
	                if(line=="#")
						break;
					else if(line=="\n")
						continue;
					else
					{
						int i=line.IndexOf('=');
						if(i==-1)
							throw new ArgumentException("Invalid format of signers list.");
						char tag=line[0];	
                        line=line.Substring(i+1);
						switch(tag)
						{
							case 'p': break;
							case 'g': signer.setSignLevel(line); break;		
							case 'o': signer.setOwner(line); break;							
							case 't': signer.setTime(line); break;	
							case 'i': signer.setKeyId(line); break;
	                        default:
								throw new ArgumentException("Invalid format of signers list.");
						}
					}
				}
				signers.Add(signer);

			}
           return signers;
		}

		/// <summary>
		/// Writes key=value lines in Hashtable enumeration order, with a null value written as
		/// empty text. It then writes the empty line that readContent treats as the end.
		/// </summary>
		static public void writeTo(StreamWriter w,Hashtable hashtable)
		{
			foreach(string key in hashtable.Keys)
			{
				string line;
				string value=(string)hashtable[key];
				line=key+"="+((value==null)? "":value);
				char[] cc=line.ToCharArray();
				for(int i=0;i<cc.Length;i++)
					switch(cc[i])
					{
						case '\n':w.Write('\\');w.Write('n'); break;
						case '\\':w.Write('\\');w.Write('\\'); break;	
						default: w.Write(cc[i]); break;
					}
				w.Write('\n');
			}
			w.Write('\n');
			w.Flush();
		}

		/// <summary>
		/// Parses the same way as the StreamReader overload, but each byte read is taken as a char
		/// with the same code, from 0 to 255.
		/// </summary>
		static public Hashtable readContent(Stream stream)
		{
			Hashtable content=new Hashtable();
			char[] cb=new char[80];
			int count;
			int c=stream.ReadByte();
			while(c!='\n' && c>=0)
			{
				count=0;
				while(c!='\n' && c>=0)
				{
					int nextChar=0;
					if(c=='\\')
					{
					
						switch(c=stream.ReadByte())
						{
							case '\\':
								c='\\';
								nextChar=stream.ReadByte();
								break;
							case 'n':
								c='\n';
								nextChar=stream.ReadByte();
								break;
							default:
								nextChar=c;
								c='\\';
								break;
						}
					}
					else
						nextChar=stream.ReadByte();

					if(count>=cb.Length)
					{
						char[] tcb=new char[cb.Length*2];
						Array.Copy(cb,0,tcb,0,count);
						cb=tcb;
					}
					cb[count++]=(char)c;
					c=nextChar;
				}
				c=stream.ReadByte();
					

				string line=new String(cb,0,count);
				int i=line.IndexOf('=');
				if(i!=-1)
				{
					string key  =line.Substring(0,i);
					string value=line.Substring(i+1);
					content[key]=value;
				}
			}
			return content;
		}
	}
}
