/*
 * Script functions over the connection settings (ConnectionProperties): 1 saves them, 2 reads one,
 * 3 sets one, 4 tells whether the local GSL settings file exists, 5 loads a bank's settings by its
 * system id, 6 gives all of them.
 */
using System;
using System.Collections;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Wrappers
{
	public class ConnectionSettingsAccessor : Accessor
	{
		public const int SAVE = 1;
		public const int GET = 2;
		public const int SET = 3;
		public const int HAS_LOCAL = 4;
		public const int LOAD_BANK = 5;
		public const int GET_ALL = 6;

		private readonly int fn;

		public ConnectionSettingsAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			ConnectionProperties properties = ConnectionProperties.Instance;
			switch (fn)
			{
				case SAVE:
					properties.store();
					return null;
				case GET:
					return properties.getProperty((string) sexp[0]);
				case SET:
					properties.setProperty((string) sexp[0], sexp[1] == null ? null : sexp[1].ToString());
					return null;
				case HAS_LOCAL:
					return properties.hasLocal();
				case LOAD_BANK:
					properties.loadIbank2RU(Convert.ToInt32(sexp[0]));
					return null;
				case GET_ALL:
					return properties.getAll();
			}
			return null;
		}
	}
}
