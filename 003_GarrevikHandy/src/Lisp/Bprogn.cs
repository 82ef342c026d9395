/*
 * Implements progn: it evaluates its forms in order and returns the value of the last one.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bprogn : Function
	{
		public Bprogn()
		{
			name = "progn";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			System.Object val = null ;
			for (int i = 0; i < sexp.Count; i++) {
				System.Object item = sexp[i];
				val = interp.evaluateSExp(item,context);
				// A return form yields a Breturn.Accessor; unwrapping it here skips the remaining
				// forms and hands back the carried value instead of the wrapper.
				if (val is Breturn.Accessor)
				{
					return ((Breturn.Accessor) val).getValue();
				}
			}
			return val;
		}

		/// <summary>
		/// evaluateCall invokes getValue on builtins, and this routes it to evaluate through the
		/// singleton interpreter.
		/// </summary>
		public override System.Object getValue(ArrayList args, EvalContext context)
		{
			return evaluate(Interpreter.getInstance(),args,context);
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count < 1)
			{
				throw new RunTimeException("Incorrect number of arguments to progn.");
			}
		}

	}
}
