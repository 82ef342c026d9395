/*
 * Implements time: it returns Environment.TickCount, the milliseconds since system start, as a
 * decimal. It never evaluates its arguments and accepts at most one.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Btime : Function
	{
		public Btime() : base("time")
		{
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			return new decimal( Environment.TickCount );
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count > 1)
			{
				throw new RunTimeException("Incorrect number of arguments to time.");
			}
		}
	}
}
