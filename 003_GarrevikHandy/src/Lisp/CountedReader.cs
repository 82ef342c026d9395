/*
 * Wraps a TextReader to remember where each token starts. read advances a counter, and nextToken
 * copies it into the reported position. After pushBack, nextToken keeps the previous start once.
 */
using System.IO;

namespace Garrevik.Handy.Lisp
{
	public class CountedReader
	{
		private TextReader baseReader;
		private int tokenPosition = 1;
		private int readPosition = 1;
private bool pushedBack = false;
		public CountedReader (TextReader stream)
		{
			baseReader = stream;
		}

		public int read ()
		{
			readPosition++;
			return baseReader.Read ();
		}

		public int getCurrentPosition ()
		{
			return tokenPosition;
		}
		public void Close ()
		{
			baseReader.Close ();
		}

		public void nextToken ()
		{
			if (pushedBack)
			{
				pushedBack = false;
				return;
			}
			tokenPosition = readPosition;
		}

		public void pushBack ()
		{
			pushedBack = true;
		}

	}
}
