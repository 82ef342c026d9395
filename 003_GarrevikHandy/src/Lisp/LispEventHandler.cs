/*
 * Runs script functions as a form event handler. The constructor keeps only the names of the given
 * function objects. Each event calls every one of them in order with the event source and the
 * form. A 'module::name' name is resolved through the interpreter's modules, and a plain name runs
 * in the handler's context.
 */
using System;
using Garrevik.Handy.Gui;
using System.Collections;

namespace Garrevik.Handy.Lisp{

public class LispEventHandler : HandyEventHandler{

    private String[] funcs= null;
    private EvalContext context = null;

    public LispEventHandler (String[] masks, String[] sources, ArrayList functions, EvalContext context)
    :base("", masks, sources){
    	funcs = new String[ functions.Count ];
		for (int i = 0; i < functions.Count; i++)
		    {
		    funcs[ i ] = ((LispObject) functions[ i ]).getName ();
    }

	this.context = context;
    }
    
    public override void  processEvent (String source, Object form)
    {
        foreach (String func in funcs)
        {
            Object[] args = new Object[2]{ source, form };
            execLispFunc(func, args, context);
        }
    }

    private Object execLispFunc (String function, Object[] data, EvalContext context)
    {
		EvalContext mod = null;
		Interpreter interp = Interpreter.getInstance ();
		// For example 'forms::onSave' looks up module 'forms' and calls 'onSave'; a name without
		// '::' runs in the context given to the constructor.
		int modDelim = function.IndexOf ("::");
		if (modDelim != - 1)
	{
		    mod = interp.getModule (function.Substring (0, modDelim));
		    function = function.Substring (modDelim + 2);
	}
	else
	{
		    mod = context;
	}
		ArrayList args = new ArrayList ();
		foreach( Object o in data )
		    args.Add (o);

		return interp.evalFunction (function, args, mod);
    }
}
}
