/*
 * Implements list: each argument is evaluated in order and the results are collected into a new
 * ArrayList. At least one argument is required, so (list) throws instead of giving an empty list.
 */
using System;

namespace Garrevik.Handy.Lisp
{
	public class Blist : Function
	{
		public Blist():base()
		{
			name = "list";
		}

		public override Object evaluate(Interpreter interp,System.Collections.ArrayList sexp,EvalContext context)
		{
		    System.Collections.ArrayList evalExpressions=new System.Collections.ArrayList();
			for (int i=0;i<sexp.Count;i++)
			{
				evalExpressions.Add(interp.evaluateSExp(sexp[i],context));
			}
			
			return evalExpressions;
		}

		public override Object getValue(System.Collections.ArrayList args,EvalContext context)
		{
			return evaluate(Interpreter.getInstance(),args,context);
		}

		public override void verifyArguments(System.Collections.ArrayList sexp)
		{
			if (sexp.Count<1)
			{
				throw new RunTimeException("Incorrect number of arguments to list.");
			}
		}
	}
}
