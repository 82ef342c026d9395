/*
 * Implements throw: it evaluates one argument, which must be a string, and raises it as the
 * message of a RunTimeException. evaluateCall then adds trace entries as the exception travels
 * outward.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bthrow : Function
	{
		public Bthrow() : base("throw")
		{
		}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			String message = (String) interp.evaluateSExp(sexp[0],context);
			throw new RunTimeException(message);
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count != 1)
			{
				throw new RunTimeException("Incorrect number of arguments to throw.");
			}
		}
	}
}
