/*
 * Parse error carrying either a line and offending token or a position; lineNumber returns 0 and
 * token returns null when the other constructors build it.
 */
using System;

namespace Garrevik.Handy.Lisp
{
	public class ParseException : Exception
	{
		private int pos;
		int _lineno;
		String _token;

		public ParseException (String msg, int lineno, String token)
		   :base(msg)
		{
			_lineno = lineno;
			_token = token;
		}

		public ParseException (string msg, int pos)
			: base(msg)
		{
			this.pos = pos;
		}

		public ParseException (string msg)
			: base(msg)
        {
    }

		public int lineNumber ()
		{
			return _lineno;
		}

		public String token ()
		{
			return _token;
		}

	}
}
