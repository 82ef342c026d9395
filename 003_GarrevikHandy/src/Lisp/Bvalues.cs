/*
 * Implements get-hash-values: it evaluates one argument, rejects anything but a Hashtable, and
 * returns a new ArrayList that holds the table's values in its enumeration order.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bvalues : Function
	{
		public Bvalues() : base("get-hash-values") {}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			Object o = interp.evaluateSExp(sexp[0],context);
			if (!(o is Hashtable))
			{
				throw new RunTimeException("Incorrect arg in 'get-hash-values'" + o);
			}
			Hashtable table = o as Hashtable;
			ArrayList list = new ArrayList();
			list.AddRange(table.Values);
			return list;
		}
	}
}
