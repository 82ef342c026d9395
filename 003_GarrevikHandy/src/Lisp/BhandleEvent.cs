using System;
using System.Collections;
using System.Windows.Forms;

using Garrevik.Handy.Gui;
using Garrevik.Handy.ClassGetter;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Lisp
{
	public class BhandleEvent : Function
	{
		public BhandleEvent():base() {
			name = "add-event-listener";
		}

		public override Object evaluate(Interpreter interp,System.Collections.ArrayList sexp,EvalContext ctx) {
			try {
                IDispatcher target = (IDispatcher)interp.evaluateSExp(sexp[0], ctx);
				
				ArrayList list = (ArrayList)interp.evaluateSExp(sexp[1], ctx);
				String[] events = new String[list.Count];
				list.CopyTo(events);

				ArrayList list2 =(ArrayList)interp.evaluateSExp(sexp[2], ctx);
				String[] phases = new String[list2.Count];
				list2.CopyTo(phases);

                ArrayList lcall = (ArrayList)interp.evaluateSExp(sexp[3], ctx);

                HandyEventHandler t = new LispEventHandler(events, phases, lcall, ctx);
				
				target.registerEventHandler(t);
                return t;
			}
			catch (System.InvalidCastException e) {
				throw new RunTimeException("Invalid param",e);
			}
		}
	}
}
