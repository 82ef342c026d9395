/*
 * Splits script text into the tokens Parser reads: EOF_TOKEN at the end, NUMBER_TOKEN with the value
 * in nval, WORD_TOKEN with the word in sval, '"' and '$' with the quoted text in sval, and any other
 * character as its own code. A ';' starts a comment to the end of the line. lineno counts lines
 * from 1; getOffset gives the 1-based position of the last token's first character, counted by
 * CountedReader. pushBack makes the next nextToken return the same token again, and until then
 * lineno is as it was before that token was read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Garrevik.Handy.Lisp
{
	public class Scanner
	{
		public const int EOF_TOKEN = -1;
		public const int NUMBER_TOKEN = -2;
		public const int WORD_TOKEN = -3;

		public string sval;

		public decimal nval;

		private readonly TextReader input;

		private readonly CountedReader reader;

		private int ttype;

		private bool pushedBack;

		private int line = 1, lineBefore = 1, tokenLine = 1;

		public Scanner(TextReader input)
		{
			this.input = input;
			reader = new CountedReader(input);
		}

		public int lineno()
		{
			return line;
		}

		public int getOffset()
		{
			return reader.getCurrentPosition();
		}

		public void pushBack()
		{
			pushedBack = true;
			reader.pushBack();
			tokenLine = line;
			line = lineBefore;
		}

		private int read()
		{
			int c = reader.read();
			if (c == '\n')
				line++;
			return c;
		}

		private static bool isWordStart(int c)
		{
			return c >= 0 && (Char.IsLetter((char)c) || "_#?%".IndexOf((char)c) >= 0);
		}

		private static bool isWordPart(int c)
		{
			return isWordStart(c) || (c >= 0 && (Char.IsDigit((char)c) || "-./".IndexOf((char)c) >= 0));
		}

		private static bool isDigit(int c)
		{
			return c >= '0' && c <= '9';
		}

		public int nextToken()
		{
			if (pushedBack)
			{
				pushedBack = false;
				reader.nextToken();
				line = tokenLine;
				return ttype;
			}
			sval = null;
			lineBefore = line;
			int c = input.Peek();
			while (c >= 0 && (Char.IsWhiteSpace((char)c) || c == ';'))
			{
				if (c == ';')
					while (c >= 0 && c != '\n')
					{
						read();
						c = input.Peek();
					}
				else
				{
					read();
					c = input.Peek();
				}
			}
			reader.nextToken();
			c = read();
			if (c < 0)
				return ttype = EOF_TOKEN;
			if (isDigit(c) || (c == '-' && isDigit(input.Peek())))
			{
				StringBuilder number = new StringBuilder().Append((char)c);
				while (isDigit(input.Peek()) || input.Peek() == '.')
					number.Append((char)read());
				nval = Decimal.Parse(number.ToString(), CultureInfo.InvariantCulture);
				return ttype = NUMBER_TOKEN;
			}
			if (isWordStart(c))
			{
				StringBuilder word = new StringBuilder().Append((char)c);
				while (isWordPart(input.Peek()))
					word.Append((char)read());
				sval = word.ToString();
				return ttype = WORD_TOKEN;
			}
			if (c == '"' || c == '$')
			{
				StringBuilder text = new StringBuilder();
				int q;
				while ((q = read()) >= 0 && q != c)
				{
					if (q == '\\' && c == '"')
					{
						q = read();
						if (q == 'n')
							q = '\n';
						else if (q == 't')
							q = '\t';
						else if (q == 'r')
							q = '\r';
						else if (q < 0)
							break;
					}
					text.Append((char)q);
				}
				sval = text.ToString();
			}
			return ttype = c;
		}
	}
}
