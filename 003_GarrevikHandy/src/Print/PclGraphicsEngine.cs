/*
 * Builds a PCL print job in memory: the constructor writes the job header and an HP-GL/2 setup
 * block, each drawing call appends PCL or HP-GL/2 commands, and Finish closes the job and returns
 * the bytes. Text placement uses a 1×1 bitmap's Graphics to measure strings with a System.Drawing
 * font kept in step with the printer font. That font drives the line wrapping and alignment in
 * Textbox and FormatString. A single shared instance is kept in a static field, and callers use
 * NewInstance first and Finish last.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Text;
using System.IO;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Print 
{
	/// <summary>
	///  Реализация графического движка (рисующего/печатающего) на основе PCL
	///  смотри также http://en.wikipedia.org/wiki/Printer_Control_Language
	/// </summary>
	public class PclGraphicsEngine 
	{
		/// <summary>
		/// Maps family names to PCL typeface ids; Font() falls back to Times for any name not
		/// listed here.
		/// </summary>
		static Hashtable fontMap;

		static PclGraphicsEngine() 
		{
			fontMap = new Hashtable();
			fontMap["Monospaced"] = PclCommands.TYPEFACE_COURIER;
			fontMap["Courier"] = PclCommands.TYPEFACE_COURIER;
			fontMap["Arial"] = PclCommands.TYPEFACE_ARIAL;
			fontMap["Helvetica"] = PclCommands.TYPEFACE_UNIVERSE;
			fontMap["SansSerif"] = PclCommands.TYPEFACE_UNIVERSE;
		}

		static PclGraphicsEngine instance;
		public static PclGraphicsEngine NewInstance() 
		{
			// Each call replaces the shared instance, so GetInstance returns null until
			// NewInstance has run once.
			instance = new PclGraphicsEngine();
			return instance;
		}

		public static PclGraphicsEngine GetInstance() 
		{
			return instance;
		}

		MemoryStream stream;
		StreamWriter pclOut;
		/// <summary>
		/// Exists only to supply a Graphics object for MeasureString; nothing is drawn on it.
		/// </summary>
		Bitmap bitmap = new Bitmap(1, 1);
		Graphics graphics = null;
		Font font;
		int fontSize = 12;

		private PclGraphicsEngine() 
		{
			graphics = Graphics.FromImage(bitmap);
			font = new Font("Times New Roman", 12.0f, FontStyle.Regular);
			stream = new MemoryStream();
			pclOut = new StreamWriter(stream, Encoding.GetEncoding(866));

			// Order matters: leave any previous language, reset, enter PCL, then set page, units,
			// orientation and Cyrillic symbol set before switching briefly to HP-GL/2 for its own
			// scaling.
			pclOut.Write(PclCommands.UEL);
			pclOut.Write(PclCommands.RESET);
			pclOut.Write(PclCommands.PCL);
			pclOut.Write(PclCommands.SET_A4);
			pclOut.Write(PclCommands.Unit("144"));
			pclOut.Write(PclCommands.SET_PORTRAIT);
			pclOut.Write(PclCommands.CLEAR_HMARGINS);
			pclOut.Write(PclCommands.SymbolSet(PclCommands.SYMBOLSET_CYR));
			pclOut.Write(PclCommands.SET_PROPORTIONAL);
			pclOut.Write(PclCommands.SET_UPRIGHT);

			//-- hpgl2 commands

			pclOut.Write(PclCommands.HPGL);
			pclOut.Write("IN;SP1;PW0;"
				//new text mode
				+ "SC0,14.1111,0,-14.1111,2;IR0,100,0,100;PU;PA0,0"
				//charSize+positions
				//charsize 72dpi
				// ;positions in logical units instead of inches
				+ "");
			pclOut.Write(PclCommands.PCL);
		}

		/// <summary>
		/// After this, pclOut is null, so any later Write throws inside Write's catch and the
		/// output is silently dropped. The returned stream is positioned at its end, so the caller
		/// must rewind it before reading.
		/// </summary>
		public MemoryStream Finish() 
		{
			Write(PclCommands.RESET);
			Write(PclCommands.UEL);
			pclOut.Flush();
			pclOut = null;
			graphics.Dispose();
			bitmap.Dispose();
			return stream;
		}

		public void NewPage() 
		{
			// A form feed ejects the current page.
			Write("\u000C");
		}

		public void Label(string str, int x, int y) 
		{
			if (str != null) 
			{
				// Text positions are doubled by uX/uY before the cursor command is written.
				Write(PclCommands.Cursor(uX(x).ToString(),uY(y).ToString()));
				Write(str);
			}
		}

		public void DrawString(string str, int x, int y) 
		{
			Label(str,x,y);
		}

		public void Line(int x1, int y1, int x2, int y2)
		{
			Write(PclCommands.HPGL);
			// HP-GL/2 coordinates go through unscaled, in the units set by the SC command in the
			// constructor.
			Write("PA;PU"+x1+","+y1
				+";PD"+x2+","+y2
				+";PU");
			Write(PclCommands.PCL);
		}

		public void DrawLine(int x1, int y1, int x2, int y2) 
		{
			Line(x1,y1,x2,y2);
		}

		public void Rect(int x, int y, int width, int height)
		{
			Write(PclCommands.HPGL);
			Write("PA"+x+","+y+";ER"+width+","+height+";PU");
			Write(PclCommands.PCL);
		}

		public void DrawRect(int x, int y, int width, int height)
		{
			Rect(x, y, width, height);
		}

		public void Circle(int x, int y, int radius) 
		{
			Write(PclCommands.HPGL);
			Write("PA"+x+","+y+";CI"+radius+";PU");

			Write(PclCommands.PCL);
		}

		public void Font(string name, int styleNumber, int sizeNumber)
		{
			string id = (string) fontMap[name];
			if (id == null) 
			{
				id = PclCommands.TYPEFACE_TIMES;
			}
			// Only the Courier typeface is switched to fixed spacing and given a pitch.
			bool monospaced = id.Equals(PclCommands.TYPEFACE_COURIER);
			if (monospaced) 
			{
				Write(PclCommands.SET_FIXED);
			}
			else 
			{
				Write(PclCommands.SET_PROPORTIONAL);
			}
			fontSize = sizeNumber;
			if (monospaced) 
			{
				// Pitch is 120 divided by the size, so size 12 gives pitch 10. Size 0 throws
				// DivideByZeroException, and sizes over 120 give pitch 0.
				Write(PclCommands.Pitch((120 / fontSize).ToString()));
			}
		
			Write(PclCommands.Height(sizeNumber.ToString()));
		
			// styleNumber is read as FontStyle flags, so 3 means bold and italic.
			bool italic = (styleNumber & (int)FontStyle.Italic) == (int)FontStyle.Italic;
			if (italic)
			{
				Write(PclCommands.SET_ITALIC);
			}
			else 
			{
				Write(PclCommands.SET_UPRIGHT);
			}
			
			bool bold = (styleNumber & (int)FontStyle.Bold) == (int)FontStyle.Bold;
			if (bold)
			{
				Write(PclCommands.Weight("+3"));
			}
			else 
			{
				Write(PclCommands.Weight("0"));
			}
			
			Write(PclCommands.Typeface(id));
			// Keeps the measuring font in step so wrapping matches the new printer font.
			font.Dispose();
			font = new Font(name, fontSize, (FontStyle)styleNumber);
		}

		public void SetFont(string name, int styleNumber, int sizeNumber) 
		{
			Font(name, styleNumber, sizeNumber);
		}

		/// <summary>
		/// Returns the vertical space used. align 1 centres each line, align 2 right-aligns it, and
		/// any other value left-aligns it.
		/// </summary>
		public int Textbox(int x, int y, int width, int height, string text, int align)
		{
			int step = (int)font.Size; 
			ArrayList lines = FormatString(text, width);
			int curY = y;
			int spaceLen = GetStringLen(" ");
			for (int i = 0; i < lines.Count; i++)
			{
				// The baseline advances before each line, so three lines at size 12 return 36.
				curY += step;
				string line = (string) lines[i];
				int curX = x;
				int lineLen = GetStringLen(line);
				// Any line with a space gets one extra space width added before it is aligned.
				if (line.IndexOf(' ') >= 0) 
				{
					lineLen += spaceLen;
				}
				switch (align)
				{
					case 1 :
						curX += (width - lineLen) / 2;
						break;
					case 2 :
						curX += (width - lineLen - 1);
						break;
				}
				Write(PclCommands.Cursor(uX(curX).ToString(), uY(curY).ToString()));
				Write(line);
			}
			return curY - y;
		}

		public ArrayList FormatString(string text, int lineWidth)
		{
			StringBuilder buf = new StringBuilder();
			// Tabs and line breaks are removed and the remaining pieces are joined with single
			// spaces, giving one paragraph to wrap.
			StringTokenizer stok = new StringTokenizer(text,"\t\r\n");
			if (stok.hasMoreTokens())
				buf.Append(stok.nextToken());
			while (stok.hasMoreTokens())
				buf = buf.Append(" ").Append(stok.nextToken());
			String strToWrap = buf.ToString();
			ArrayList strings = new ArrayList();
			if (strToWrap.Length == 0)
				return strings;
			// The average character width gives a first guess, e.g. 50 characters measuring 300
			// give 6, so a width of 100 allows 16 characters.
			int charWidth = GetStringLen(strToWrap) / strToWrap.Length;
			int max = Math.Max(1, lineWidth / charWidth); //-- грубый оценочный максимум, не меньше знака
			while (strToWrap.Length > 0)
			{
				int sub;
				if (strToWrap.Length < max) 
					sub = strToWrap.Length;
				else
					sub = max;
				string str = strToWrap.Substring(0, sub);
				// Trims one character at a time until the text fits, but always keeps at least one
				// character.
				while (GetStringLen(str) > lineWidth && sub > 1)
				{
					sub--;
					str = strToWrap.Substring(0, sub);
				}
				int i = str.Length;
				if (i < strToWrap.Length)
				{
					// If the cut falls inside a word, the line breaks at its last space, and that
					// space is skipped. With no space at all, the word is cut hard.
					if (strToWrap[i] != ' ') 
						i = str.LastIndexOf(" ");
					if (i != -1) 
					{
						str = str.Substring(0, i);
						if (strToWrap[i] == ' ') i++;
					}
					else i = str.Length;
				}
				strings.Add(str);
				strToWrap = strToWrap.Substring(i);
			}
			return strings;
		}

		int GetStringLen(string text)
		{
			return graphics.MeasureString(text, font).ToSize().Width;
		}

		/// <summary>
		/// Swallows every write failure, including those after Finish.
		/// </summary>
		void Write(string s) 
		{
			try 
			{
				pclOut.Write(s);
			} 
			catch(Exception) 
			{
			}
		}

		int uX(int x) 
		{
			return x*2;
		}

		int uY(int y) 
		{
			return y*2;
		}

	}
}
