/*
 * Implements mul: it evaluates every argument in order and multiplies them as decimals, starting
 * from 1, so (mul 2 3 4) gives 24. A non-decimal value makes the cast throw.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bmul : Function
	{
		public Bmul()
		{
			name = "mul";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context) 
		{
			decimal product = 1;
			for (int i = 0; i < sexp.Count; i++) {
				System.Object item = sexp[i];
				product *= (decimal) interp.evaluateSExp(item,context);
			}
			return product;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count < 2)
			{
				throw new RunTimeException("Incorrect number of arguments to mul.");
			}
		}
	}
}
