/*
 * Implements typeof: it evaluates one argument and maps it to a type name, giving "nil", "string",
 * "bool", "number", "date" or "exception" for those values.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Btypeof : Function
	{
		public Btypeof()
		{
			name = "typeof";
		}
		
		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context) 
		{
			Object arg = interp.evaluateSExp(sexp[0],context);
			if (arg == null) 
			{
				return "nil";
			} 
			else if (arg is String) 
			{
				return "string";
			} 
			else if (arg is bool) 
			{
				return "bool" ;
			} 
			else if (arg is decimal) 
			{
				return "number";
			}
			else if (arg is DateTime)
			{
				return "date";
			}
			else if (arg is Exception)
			{
				return "exception";
			}
			else 
			{
				// Any other value gives its .NET type name, so a list yields "ArrayList" and a
				// hash table "Hashtable".
				return arg.GetType().Name;
			}
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count != 1)
			{
				throw new RunTimeException("Incorrect number of arguments.");
			}
		}
	}
}
