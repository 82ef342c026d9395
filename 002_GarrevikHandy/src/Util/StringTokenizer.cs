/*
 * Splits a string into tokens at any of a set of delimiter characters; with returnDelims each
 * delimiter comes back as a token of its own.
 */
using System;

namespace Garrevik.Handy.Util
{
	public class StringTokenizer
	{
		private readonly string str;

		private readonly string delims;

		private readonly bool returnDelims;

		private int position;

		public StringTokenizer(string str, string delims) : this(str, delims, false)
		{
		}

		public StringTokenizer(string str, string delims, bool returnDelims)
		{
			this.str = str;
			this.delims = delims;
			this.returnDelims = returnDelims;
		}

		private int skipDelims(int pos)
		{
			while (!returnDelims && pos < str.Length && delims.IndexOf(str[pos]) >= 0)
				pos++;
			return pos;
		}

		public bool hasMoreTokens()
		{
			return skipDelims(position) < str.Length;
		}

		public string nextToken()
		{
			position = skipDelims(position);
			if (position >= str.Length)
				throw new InvalidOperationException("No more tokens");
			int start = position;
			if (delims.IndexOf(str[position]) >= 0)
				return str.Substring(start, ++position - start);
			while (position < str.Length && delims.IndexOf(str[position]) < 0)
				position++;
			return str.Substring(start, position - start);
		}
	}
}
