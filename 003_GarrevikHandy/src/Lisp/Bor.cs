/*
 * Implements a two-argument or that short-circuits: the second argument is evaluated only when the
 * first yields false. Both values must be bools.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bor : Function
	{
		public Bor()
		{
			name = "or";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			bool v1 = (bool) interp.evaluateSExp(sexp[0],context);
			if (v1)
			{
				return true;
			}
			bool v2 = (bool) interp.evaluateSExp(sexp[1],context);
			return v2 || v1;
		}

		public override int numArguments()
		{
			return 2;
		}
	}
}
