/*
 * Implements print: it evaluates each argument, joins their string forms with no separator, logs
 * the line at info level and returns it. A null value adds nothing.
 */
using System;
using System.Collections;
using System.Text;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Lisp
{
	public class Bprint : Function
	{
		public Bprint()
		{
			name = "print";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			StringBuilder buffer = new StringBuilder();
			for (int i = 0; i < sexp.Count;i++)
			{
				System.Object val = interp.evaluateSExp
					(sexp[i],context);
				buffer.Append(val);
			}
			String line = buffer.ToString();
			Logger.Info(line);
			return line;
		}
	}
}
