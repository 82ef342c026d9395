/*
 * Lets a script function order a collection. Each comparison fills slots 1 and 2 of a reused call
 * list whose slot 0 is the compare function, evaluates it and takes the sign of the number
 * it gives (a script number, or an int from a host function).
 */
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class SortComparator : IComparer
	{
		private EvalContext context;
		ArrayList call = new ArrayList(3);
		public SortComparator (object compareFunc, EvalContext context)
		{
			call.Add (((ArrayList) compareFunc)[0]);
			call.Add (null);
			call.Add (null);
			this.context = context;
		}

		public int Compare (object arg1, object arg2)
		{
			Interpreter interpreter = Interpreter.getInstance ();
			call[1] = arg1;
			call[2] = arg2;
			object o = interpreter.evaluateCall(call, context);
			return System.Math.Sign(System.Convert.ToDecimal(o));
		}
	}
}
