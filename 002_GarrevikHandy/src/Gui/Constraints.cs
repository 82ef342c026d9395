/*
 * Parses a layout constraint from an XML PARAM element whose VALUE attribute holds a
 * comma-separated list of four integers and optional alignment letters. CreateInstance walks the
 * reader to the element and passes the attribute text to ReadParams, which builds the instance.
 * The getters then expose the four numbers and the two alignments, which are FULL unless set.
 */
using System;
using System.Xml;
using System.Collections;

namespace Garrevik.Handy.Gui
{
	public class Constraints
	{
		private int[] values;
		private string name;

		private Align hAlign = Align.FULL;
		private Align vAlign = Align.FULL;

		public enum Align 
		{
			LEFT		= -100,
			CENTER		= -101,
			RIGHT		= -102,
			FULL		= -103
		}

		
		private Constraints() {}

		public int[] GetValues()
		{
			return values;
		}

		public Align GetHAlign()
		{
			return this.hAlign;
		}

		public Align GetVAlign()
		{
			return this.vAlign;
		}

		/// <summary>
		/// Each read returns a new instance whose values array is null and whose alignments are
		/// FULL.
		/// </summary>
		public static Constraints Empty
		{
			get	{ return new Constraints(); }
		}

		/// <summary>
		/// Returns at the first end tag, so a self-closing PARAM, which has no end tag, makes
		/// reading go on to the enclosing element's close; returns null if no PARAM came before it.
		/// </summary>
		public static Constraints CreateInstance(XmlTextReader reader)
		{
			Constraints c = null;

			while (reader.Read()) 
			{
				switch (reader.NodeType) 
				{
					case XmlNodeType.Element:
						if (reader.Name.ToUpper().Equals("PARAM")) 
						{
							String sVal = "";
							String sName = "";

							while(reader.MoveToNextAttribute())
							{
								string attrName = reader.Name.ToUpper();
								
								if ( attrName.Equals("NAME") ) 
								{
									sName = reader.Value;
								} 
								else if ( attrName.Equals("VALUE") ) 
								{
									sVal = reader.Value;
								}
							}
							
							c = ReadParams(sVal);
							c.name = sName;
						}
						break;
					case XmlNodeType.EndElement:
						return c;
				}
			}

			return c;
		}


		public static Constraints ReadParams(String vals)
		{
			Constraints c = new Constraints();
			vals = vals.ToUpper();

			ArrayList list = new ArrayList();
			int idx = 0;
			int start = 0;
			int count = 0;
			do 
			{
				idx = vals.IndexOf(',', start);
				String token;
				if (idx == -1) 
				{
					token = vals.Substring(start, vals.Length - start);
				} 
				else 
				{
					token = vals.Substring(start, idx - start);
					start = idx + 1;
				}
				token = token.Trim();

				// Example: "10, 20, 30, 40, L, C" gives values {10, 20, 30, 40}, hAlign LEFT from
				// token 4 and vAlign CENTER from token 5; any other letter maps to FULL.
				if (Char.IsLetter(token[0])) 
				{
					Align a = Align.FULL;
					switch (token) 
					{
						case "L":
							a = Align.LEFT;
							break;
						case "C":
							a = Align.CENTER;
							break;
						case "R":
							a = Align.RIGHT;
							break;
					}
					if (count == 4)
					{
						c.hAlign = a;
					}
					else if (count == 5)
					{
						c.vAlign = a;
					}
					list.Add(a);
				}
				else 
				{
					list.Add(System.Convert.ToInt32(token));
				}
				count++;
			}
			while (idx != -1);
			// Only the first four list entries are copied, so the string needs at least four
			// tokens.
			c.values = new int[4];
			list.CopyTo(0,c.values,0,4);
			return c;
		}
	}
}
