/*
 * Implements quote: it returns its single argument unevaluated, except that a symbol becomes its
 * name string, so (quote foo) yields "foo".
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bquote : Function 
	{
		public Bquote() : base("quote"){}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			Object f = sexp[0];
			if (f is LispObject)
			{
				return ((LispObject)f).getName();
			}
			return f;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count != 1)
			{
				throw new RunTimeException("Incorrect number of arguments to quote.");
			}
		}
	}
}
