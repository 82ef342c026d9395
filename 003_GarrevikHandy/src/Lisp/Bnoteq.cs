/*
 * Implements noteq: it passes the same unevaluated arguments to its own private Beq instance and
 * negates the bool result.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bnoteq : Function
	{
		private Function eq  = new Beq();

		public Bnoteq()
		{
			name = "noteq";
		}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			return !((bool)  eq.evaluate(interp,sexp, context)) ;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count < 2)
			{
				throw new RunTimeException("Incorrect number of arguments to noteq.");
			}
		}
	}
}
