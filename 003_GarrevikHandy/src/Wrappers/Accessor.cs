using System;
using System.Collections;
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Wrappers
{
	/// <summary> Доступ к полям обертки (методам типа get и set)
	/// </summary>
	[Serializable]
	public abstract class Accessor : Function 
	{
		object obj = null;

		public override abstract object evaluate(Interpreter interp, ArrayList sexp, EvalContext context);

		public void setStruct(object obj)
		{
			this.obj = obj;
		}

		public object getStruct() {
			return obj;
		}
	}
}
