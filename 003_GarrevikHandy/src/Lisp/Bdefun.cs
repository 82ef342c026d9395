/*
 * Implements defun. evaluate builds a UserFunction from a name symbol, a list of argument symbols
 * and the remaining body; getValue also stores it in the caller's context.
 */
using System;

namespace Garrevik.Handy.Lisp
{

	public class Bdefun : Function 
	{
		public Bdefun():base()
		{
			name="defun";
		}

		public override Object evaluate(Interpreter interp,System.Collections.ArrayList sexp,EvalContext context)
		{
			String functionName=((LispObject)sexp[0]).getName();
			System.Collections.ArrayList argList=(System.Collections.ArrayList)sexp[1];
			
			int count=argList.Count;
			
			String[] argNames=new String[count];
			for (int x=0;x<count;x++)
			{
				Object o=argList[x];
				if (!(o is LispObject)) {
					throw new RunTimeException("Argument #"+x+" of defun not valid.");
				}
				argNames[x]=((LispObject)o).getName();
			}
			// The arity is appended to the name, so (defun sq (x) ...) is built as "sq@1".
			// Definitions with the same name but different argument counts stay apart.
			UserFunction func=new UserFunction(functionName+"@"+count,argNames,Interpreter.ccdr(sexp));
			return func;
		}

		public override object getValue(System.Collections.ArrayList args,EvalContext context)
		{
			EvalContext newContext=new EvalContext(context);
			Function f=(Function)this.evaluate(Interpreter.getInstance(),args,newContext);
			// Stored in the caller's context rather than the fresh one, so the function stays
			// visible after the defun call returns.
			context.addValue(f.getName(),f);
			return f;
		}

		public override void verifyArguments(System.Collections.ArrayList sexp)
		{
			switch (sexp.Count)
			{
				case 0:
					throw new System.Exception("Missing function name for defun.");
				case 1:
					throw new System.Exception("Missing argument list for defun.");
				case 2:
					throw new System.Exception("Missing function body for defun.");
				default:
					return;
			}
		}
	}
}
