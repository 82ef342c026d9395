/*
 * Implements add-event-listener with four arguments: an IDispatcher target, a list of event names,
 * a list of source names and a list of functions. A LispEventHandler is built from these and the
 * current context, registered on the target and returned.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Garrevik.Handy.Gui;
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
				
				ArrayList eventList = (ArrayList)interp.evaluateSExp(sexp[1], ctx);
				String[] events = new String[eventList.Count];
				eventList.CopyTo(events);

				ArrayList sourceList =(ArrayList)interp.evaluateSExp(sexp[2], ctx);
				String[] sources = new String[sourceList.Count];
				sourceList.CopyTo(sources);

                ArrayList functions = (ArrayList)interp.evaluateSExp(sexp[3], ctx);

                HandyEventHandler handler = new LispEventHandler(events, sources, functions, ctx);
				
				target.registerEventHandler(handler);
                return handler;
			}
			catch (System.InvalidCastException e) {
				// Wrong argument types, including list elements that cannot be copied into the
				// string arrays, surface here as a RunTimeException.
				throw new RunTimeException("Invalid param",e);
			}
		}
	}
}
