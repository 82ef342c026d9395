/*
 * Implements do-with-splash-screen: it evaluates a message, then runs the second argument on a
 * worker thread while a SplashScreen is displayed. The third argument is wired as the handler for
 * the screen's cancel event. The interpreter, context and form are kept in instance fields so the
 * nested Task and CancelRequestHandler can reach them from other threads. The worker stores its
 * result, or the exception it caught, and sets AsyncClosed on the form. Once DisplayScreen
 * returns, the result is returned, or the exception is logged and rethrown.
 */
using System;
using System.Collections;
using Garrevik.Handy.Util;
using Garrevik.Handy.Gui;

namespace Garrevik.Handy.Lisp
{
	public class BsplashScreen : Function
	{
		private class CancelRequestHandler
		{
			private BsplashScreen   parent;
			private ArrayList       code;

			public CancelRequestHandler(BsplashScreen parent, ArrayList code)
			{
				this.parent     = parent;
				this.code       = code;
			}

			/// <summary>
			/// Runs the cancel code in the same context as the body, on whichever thread raises the
			/// event.
			/// </summary>
			public void cancelRequest(object sender, EventArgs e)
			{
				parent.interp.evaluateSExp( code, parent.context );
			}
		}

		private class Task
		{
			public BsplashScreen    parent;
			public Object           result;
			public ArrayList        code;

			public Task(BsplashScreen parent, ArrayList code)
			{
				this.parent     = parent;
				this.code       = code;
				System.Threading.Thread thread = new System.Threading.Thread( new System.Threading.ThreadStart( ThreadProc ) );
				thread.Start();
			}

			public void ThreadProc()
			{
				try 
				{
					result = parent.interp.evaluateSExp( code, parent.context ); 
				}
				catch (Exception e)
				{
					result = e;
				}
				finally
				{
					// Closing the form even when the body throws lets DisplayScreen return and
					// evaluate report the stored exception.
					parent.form.AsyncClosed = true;
				}
			}
		}

		/// <summary>
		/// The single builtin instance is shared through BUILTINS, so these fields hold the values
		/// of the most recent call.
		/// </summary>
		private Interpreter     interp;
		private EvalContext     context;
		private SplashScreen    form;
 
		public override System.Object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			this.interp                 = interp;
			this.context                = context;
			String message              = (String)     interp.evaluateSExp(sexp[0],context);
			ArrayList code              = (ArrayList)                     sexp[1];
			ArrayList cancelCode        = (ArrayList)                     sexp[2];

			Object result;

			Logger.Info( message );
			CancelRequestHandler handler = new CancelRequestHandler(this, cancelCode);
			form                        = new SplashScreen(new EventHandler(handler.cancelRequest));
			Task             t          = new Task(this, code);
			form.DisplayScreen();

			result = t.result;
			if ( result is Exception )
			{
				Logger.Error( (Exception) result );
				throw (Exception) result;
			}
			
			return result;
		}


		public override void verifyArguments(ArrayList sexp)
		{
			if (sexp.Count != 3)
			{
				throw new RunTimeException("Incorrect number of arguments to do-with-splash-screen@3.");
			}
		}
	}
}
