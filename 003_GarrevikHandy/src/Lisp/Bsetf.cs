/*
 * Implements setf over pairs of place and value. Each value is evaluated and then stored in one of
 * two ways: under a symbol's name in the current context, or into a hash table through
 * Bgethash.setValue for a (gethash key table) place. The value of the last pair is returned.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bsetf : Function
	{
		public Bsetf()
		{
			name = "setf";
		}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context)
		{
			System.Object result = null;
			for (int i = 0; i < sexp.Count; i+=2)
			{
				System.Object place = sexp[i];
				result = interp.evaluateSExp(
					sexp[i+1],context);
				if (place is LispObject)
				{
					LispObject lhs = (LispObject) place;
					String keyName = lhs.getName();
					// addValue removes the binding when result is null, so setting a variable to
					// nil unbinds it in this context.
					context.addValue(keyName,result);
				}
				else if (place is ArrayList)
				{
					ArrayList list = (ArrayList) place;
					LispObject function = (LispObject) list[0];
					String functionName = function.getName();
					if (functionName != "gethash")
					{
						throw new RunTimeException
							("Unsupported accessor in setf:" + functionName);
					}
					Bgethash gethash = new Bgethash();
					ArrayList args = new ArrayList();
					// The place's own arguments are evaluated and the new value is appended last,
					// so (setf (gethash k h) v) passes [k, h, v] to setValue.
					for (int j = 1; j < list.Count; j++)
					{
						args.Add( interp.evaluateSExp(list[j],context));
					}
					args.Add(result);
					gethash.setValue(args,context);
				}
				else
				{
					throw new RunTimeException("Illegal setf arguments");
				}
			}
			return result;
		}
		
		public override System.Object getValue(ArrayList args, EvalContext context)
		{
			return evaluate(Interpreter.getInstance(),args,context);
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count < 2)
			{
				throw new RunTimeException("Too few arguments to setf.");
			}
			// An odd count is rejected so that sexp[i+1] always exists inside the loop.
			if (sexp.Count % 2 != 0)
			{
				throw new RunTimeException("setf requires variable value pairs.");
			}
		}

	}
}
