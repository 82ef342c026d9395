/*
 * Implements do-with-progress-bar: it evaluates a title and a message, then runs the third
 * argument on a worker thread while a ProgressBarForm is shown. The worker stores in its Task
 * either the result or any exception it caught, and sets AsyncClosed on the form when it finishes.
 * After form.Run returns, evaluate reads that stored value and returns it, or logs it and rethrows
 * it if it is an exception.
 */
using System;
using System.Collections;
using Garrevik.Handy.Util;
using Garrevik.Handy.Gui;

namespace Garrevik.Handy.Lisp
{
	public class BprogressBar : Function
	{
		private class Task
		{
			public ProgressBarForm  form;
			public Object           result;
			public Interpreter      interp;
			public ArrayList        code;
			public EvalContext      context;

			public Task(ProgressBarForm form, Interpreter interp, ArrayList code, EvalContext context)
			{
				this.form       = form;
				this.interp     = interp;
				this.code       = code;
				this.context    = context;
				// The thread starts inside the constructor, so evaluation can begin before
				// form.Run is called.
				System.Threading.Thread thread = new System.Threading.Thread( new System.Threading.ThreadStart( ThreadProc ) );
				thread.Start();
			}

			public void ThreadProc()
			{
				try 
				{
					result = interp.evaluateSExp( code, context ); 
				}
				catch (Exception e)
				{
					// Catching here keeps the exception off the worker thread, so evaluate can
					// rethrow it on the calling thread.
					result = e;
				}
				finally
				{
					form.AsyncClosed = true;
				}
			}
		}
 
		public override System.Object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			String title                = (String)     interp.evaluateSExp(sexp[0],context);
			String message              = (String)     interp.evaluateSExp(sexp[1],context);
			// The body is taken unevaluated so that it runs on the worker thread rather than here.
			ArrayList code              = (ArrayList)                     sexp[2];

			Object result;

			Logger.Info( message );
			ProgressBarForm  form       = new ProgressBarForm(title, message);
			Task             t          = new Task(form, interp, code, context);
			form.Run();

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
				throw new RunTimeException("Incorrect number of arguments to do-with-progress-bar.");
			}
		}
	}
}
