/*
 * Base class for the interpreter's functions. Subclasses supply evaluate and may fix an argument
 * count, which the default verifyArguments checks. getValue evaluates on the shared interpreter,
 * and setValue does nothing unless overridden.
 */
using System;
using System.Collections;


namespace Garrevik.Handy.Lisp
{
	public abstract class Function
	{
		public String name;
		
		public String module;
		
		protected String description;
		
		public Function(String name) 
		{
			this.name = name;
		}
		
		public Function()
		{
		}
		
		public virtual Object getValue(ArrayList args, EvalContext context)
		{
			return evaluate(Interpreter.getInstance(), args,context);
		}

		public virtual void setValue(ArrayList args, EvalContext context) {
		}

		public abstract Object evaluate(Interpreter interp,ArrayList sexp,EvalContext context);

		/// <summary>
		/// -1 is the marker for any number of arguments and skips the check. A subclass returning
		/// 2, for example, makes a call with 3 arguments throw in verifyArguments.
		/// </summary>
		public virtual int numArguments()
		{
			return -1;
		}

		public virtual void verifyArguments(ArrayList sexp)
		{
			if (numArguments() == -1)
				return;
			if (numArguments () != sexp.Count)
				throw new RunTimeException("Illegal call to " + numArguments () + 
					" arg function [" + getName () + "] with " + sexp.Count + " args");
		}

		public String getName() 
		{
			return name;
		}
	}
}
