/*
 * Implements eval. Its one argument must evaluate to a list, which is then called as a function
 * form in the current context.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Beval : Function
    {
        public Beval()
            : base()
        {
            name = "eval";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext ctx)
        {
            ArrayList sexpToBeEvaluated = (ArrayList)interp.evaluateSExp(sexp[0], ctx);
            // A string head is turned into a symbol so that a form built from text can be called;
            // for example, "init::init" becomes function init in module init. The list is changed
            // in place, so the caller's list keeps the symbol afterwards.
            if (sexpToBeEvaluated.Count > 0 && sexpToBeEvaluated[0] is string)
            {
                string funcStr = (string)sexpToBeEvaluated[0];
                LispObject fnObj;

                int fnIndex = funcStr.IndexOf("::");
                if (fnIndex == -1)
                {
                    fnObj = new LispObject(funcStr);
                }
                else
                {
                    String moduleName = funcStr.Substring(0, fnIndex);
                    funcStr = funcStr.Substring(fnIndex + 2);
                    fnObj = new LispObject(funcStr);
                    fnObj.setModule(moduleName);
                }
                sexpToBeEvaluated[0] = fnObj;
            }
            return interp.evaluateCall(sexpToBeEvaluated, ctx);
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count != 1)
            {
                throw new RunTimeException("Incorrect number of arguments to eval.");
            }
        }

    }
}
