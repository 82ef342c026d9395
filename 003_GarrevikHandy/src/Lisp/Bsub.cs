/*
 * Implements sub: it evaluates the first argument and subtracts each following one from it as
 * decimals, so (sub 10 3 2) gives 5.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bsub : Function
	{
		public Bsub()
		{
			name = "sub";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context) 
		{
            decimal difference = (decimal) interp.evaluateSExp(sexp[0],context);
			for (int i = 1; i < sexp.Count; i++) 
            {
            	System.Object item = sexp[i];
				difference -= (decimal) interp.evaluateSExp
					(item,context);
			}
			return difference;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count < 2)
			{
				throw new RunTimeException("Incorrect number of arguments to sub.");
			}
		}
	}
}
