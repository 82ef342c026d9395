/*
 * Implements remhash: it evaluates a key and a Hashtable, removes that key and returns the value
 * it held, or null when the key was absent.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bremhash : Function
	{
		public Bremhash()
		{
			name = "remhash";
		}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext ctx) 
		{
			System.Object key = interp.evaluateSExp(sexp[0],ctx);
			Hashtable table = (Hashtable) interp.evaluateSExp(sexp[1],ctx);
			Object o = table[key];
			table.Remove(key);
			return o;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count != 2)
			{
				// This plain Exception is wrapped into a RunTimeException by the catch in
				// evaluateCall.
				throw new Exception("Incorrect number of arguments to remhash.");
			}
		}
	}
}
