/*
 * Implements not: it evaluates its single argument, which must yield a bool, and returns the
 * negation.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bnot : Function
	{
		public Bnot()
		{
			name = "not";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			return !((bool) interp.evaluateSExp
					(sexp [0] , context));
		}

		public override int numArguments()
		{
			return 1;
		}
	}
}
