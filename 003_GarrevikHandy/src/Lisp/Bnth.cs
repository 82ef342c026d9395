/*
 * Implements nth: it evaluates an index and a list, truncates the decimal index to an int, and
 * returns that element, so index 1 gives the second element.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bnth : Function 
	{
		public Bnth() : base("nth")
		{

		}
		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			decimal index = (decimal) interp.evaluateSExp(sexp[0],context);
			IList list = (IList) interp.evaluateSExp(sexp[1],context);
			return list[Decimal.ToInt32(index)];
		}
	}

}
