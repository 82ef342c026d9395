/*
 * Script runtime error that collects call frames as it propagates. ToString prints the message,
 * one line per frame in the order added, then the inner exception.
 */
using System;
using System.Text;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class RunTimeException : Exception
	{
		private ArrayList traces = new ArrayList();

        public RunTimeException(string msg) : base(msg)
        {
        }


		public RunTimeException (string msg, Exception e)
			: base(msg, e)
        {
        }

		/// <summary>
		/// argsCount is stored with the frame but is not printed by ToString.
		/// </summary>
		public void addTrace (string module, string function, int argsCount, int line, string sourceCode)
		{
			traces.Add (new Trace (module, function, argsCount, line, sourceCode));
		}


		public override string ToString()
        {
			StringBuilder sb = new StringBuilder ();
			sb.Append ("LispException : ").Append (this.Message);

			for (int i = 0, j = traces.Count; i < j; i++)
	{
			    Trace trace = (Trace) traces[ i ];
			    sb.Append ("\r\n at ").Append (trace.module).Append ("::")
	    .Append (trace.function)
		    .Append ("(").Append (trace.sourceCode)
		    .Append (":").Append (trace.line).Append (")");
	}
			if (this.InnerException != null)
	{
			    sb.Append ("\r\n");
				sb.Append (this.InnerException.ToString ());
	}
			return sb.ToString();
}

		private class Trace
		{
			public string sourceCode;
			public Trace (string module, string function, int argsCount, int line, string sourceCode)
			{
	    this.module = module;
	    this.function = function;
	    this.argsCount = argsCount;
	    this.line = line;
	    // A null source is shown as <Unknown Source>, the same text the four-argument constructor
	    // passes.
	    this.sourceCode = sourceCode == null ? "<Unknown Source>" : sourceCode;
	}
			public Trace (string module, string function, int argsCount, int line)
			    : this (module, function, argsCount, line, "<Unknown Source>")
			{

			}
			public string module;
			public string function;
			public int argsCount;
	public int line;
    };
    }
}
