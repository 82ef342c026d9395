using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bnoteq : Function
	{
		private Function f  = new Beq();

		public Bnoteq()
		{
			name = "noteq";
		}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			return !((bool)  f.evaluate(interp,sexp, context)) ;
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
