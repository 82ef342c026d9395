/*
 * Implements cond, where each argument is a clause of exactly two forms: a test and a result.
 */
using System;

namespace Garrevik.Handy.Lisp
{
	public class Bcond : Function
	{
		public Bcond():base()
		{
			name = "cond";
		}

		public override Object evaluate(Interpreter interp, System.Collections.ArrayList sexp, EvalContext context)
		{
			System.Collections.ArrayList pairs=new System.Collections.ArrayList();

			// All clauses are shape-checked before any test runs. One malformed clause therefore
			// fails the call even when an earlier test would have matched.
			for (int x=0;x<sexp.Count;x++)
			{
				System.Collections.ArrayList pair=(System.Collections.ArrayList)sexp[x];
				if (pair.Count!=2)
				{
					throw new RunTimeException("Invalid agument count ! "+pair.Count);
				}
				pairs.Add(pair);
			}

			for (int x=0;x<pairs.Count;x++)
			{
				System.Collections.ArrayList pair=(System.Collections.ArrayList)pairs[x];
				// Tests must yield booleans. The first true test decides the result and later
				// clauses are not evaluated; with no true test the result is null.
				bool eval=(bool)interp.evaluateSExp(pair[0],context);
				if (eval)
				{
					return interp.evaluateSExp(pair[1],context);
				}
			}
			return null;
		}

		public override Object getValue(System.Collections.ArrayList args,EvalContext context)
		{
			return evaluate(Interpreter.getInstance(),args,context);
		}

		public override void verifyArguments(System.Collections.ArrayList sexp)
		{
			if (sexp.Count<1)
			{
				throw new System.Exception("Incorrect number of arguments to cond.");
			}
		}
	}
}
