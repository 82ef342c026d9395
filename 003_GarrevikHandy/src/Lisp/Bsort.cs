/*
 * Implements sort: it evaluates a list and an ordering, then sorts a shallow copy with a
 * SortComparator built from them. The copy is returned and the original list stays unchanged.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bsort : Function
	{
		public Bsort()
		{
			name = "sort";
		}
		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			System.Object val = null;
			try 
			{
				ArrayList list = (ArrayList) interp.evaluateSExp(sexp[0],context);
				System.Object order = interp.evaluateSExp(sexp[1],context);
				SortComparator comparator = new SortComparator(order,context);
				ArrayList sorted = (ArrayList) list.Clone();

				sorted.Sort(comparator);
				val = sorted;

			} 
			catch
			{
				// Any failure inside the try, including a bad cast of the arguments, is reported
				// with this same message.
				throw new RunTimeException("Non-number type return the compare function.");
			}
			return  val;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count != 2)
			{
				throw new RunTimeException("Incorrect number of arguments to sort.");
			}
		}
	}
}
