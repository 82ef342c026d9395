/*
 * A script-defined function: evaluate binds each parameter name to the argument at the same index
 * in the given context, then interprets the body there; numArguments reports the parameter count.
 */
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class UserFunction : Function {
		private string[] paramNames;
		private ArrayList body;
		public UserFunction(string name, string[] paramNames, ArrayList body) {
			this.name = name;
			this.paramNames = paramNames;
			this.body = body;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context) {
			for (int i = 0; i < paramNames.Length; ++i) {
				context.addValue(paramNames[i], sexp[i]);
			}
			return interp.interpret(body, context);
		}

		public override int numArguments() {
			return paramNames.Length;
		}
	}
}
