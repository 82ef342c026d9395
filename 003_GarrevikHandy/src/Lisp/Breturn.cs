/*
 * Implements return: it evaluates its optional argument, using null when there is none, and wraps
 * the value in an Accessor. progn recognises the Accessor and unwraps it to stop its sequence
 * early.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Breturn : Function
	{
		public Breturn() : base("return") { }

		public override System.Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context) 
		{
			System.Object val = sexp.Count != 0 ? 
			interp.evaluateSExp(sexp[0],context) : null;
            return new Accessor(val);			
		}

		public class Accessor 
		{
			private System.Object value;
            
			internal Accessor(System.Object value) 
			{
				this.value = value;
			}
			
			public System.Object getValue() 
			{
				return value;
			}
		}
	}

}
