/*
 * Implements the module form: the first argument, a symbol or a string, names a new Module, which
 * is registered with the interpreter before the remaining forms are processed inside it. An
 * (import-module X) form of exactly two elements records an import. Every other list form is
 * evaluated in the module, and any Function it yields is tagged with the module name. Forms that
 * are not lists are skipped.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Bmodule : Function
	{
		public Bmodule()
		{
			name = "module";
		}

		public override System.Object evaluate(Interpreter interp,ArrayList sexp, EvalContext context) 
		{
			System.Object modName    = sexp [0];
			String moduleName = ((modName is LispObject) ? ((LispObject) modName).getName () : ((String) modName));
			Module module = new Module (moduleName);
			// Registration has to come first, because evaluateSExp and evaluateCall look the
			// current context up in the module table by its name.
			interp.addModule (module);
			for (int i = 1; i < sexp.Count; i++) 
			{
				System.Object form = sexp [i];
				if (form is ArrayList)
				{
					ArrayList list = (ArrayList) sexp [i];
					if (list.Count == 2 && list [0] is LispObject && "import-module" == ((LispObject) list [0]).getName ())
					{
						if (list [1] is LispObject)
						{
							module.importModule (((LispObject) list [1]).getName ());
						}
						else
						{
							module.importModule ((System.String) list [1]);
						}
					}
					else
					{
						System.Object result = interp.evaluateSExp (sexp [i], module);
						if (result is Function) 
						{
							((Function) result).module = moduleName;
						}
					}
				} 
			}
			return module ;
		}

		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count < 1)
			{
				throw new RunTimeException("Too few arguments to module.");
			}
		}
	}
}
