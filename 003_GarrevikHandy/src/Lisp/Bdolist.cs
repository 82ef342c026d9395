/*
 * Implements dolist as (dolist (var list-form) body), where the list form must evaluate to an
 * ArrayList. var is bound to each element in turn in the caller's context, so it keeps the last
 * element afterwards. Only the first body form is evaluated on each pass. The result is that
 * form's last value, or null for an empty list.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Bdolist : Function
    {
        public Bdolist()
            : base()
        {
            name = "dolist";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {

            ArrayList paramsList = (ArrayList)sexp[0];
            object controlVariable = paramsList[0];
            string controlVariableName = ((LispObject)controlVariable).getName();
            ArrayList list = (ArrayList)interp.evaluateSExp(paramsList[1], context);
            object body = sexp[1];

            object result = null;
            for (int i = 0; i < list.Count; i++)
            {
                context.addValue(controlVariableName, list[i]);
                result = interp.evaluateSExp(body, context);
            }
            return result;
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count < 2)
            {
                throw new RunTimeException("Incorrect number of arguments to dolist.");
            }
        }
    }
}
