/*
 * Implements eq. The first argument is compared with each later one rather than with its
 * neighbour. Evaluation stops at the first mismatch, so later arguments are not evaluated.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Beq : Function
    {
        public Beq()
            : base()
        {
            name = "eq";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext ctx)
        {
            object o1 = interp.evaluateSExp(sexp[0], ctx);
            object o2 = null;
            for (int i = 1; i < sexp.Count; i++)
            {
                o2 = interp.evaluateSExp(sexp[i], ctx);
                // A null first value matches only null.
                if (o1 == null)
                {
                    if (o2 != null)
                    {
                        return false;
                    }
                }
                else
                    if (o1 is decimal && o2 is decimal)
                    {
                        // Two decimals are compared by numeric value; any other pair goes through
                        // the first value's Equals. For example, (eq 1 1 2) returns false only
                        // after evaluating the third argument.
                        if (((decimal)o1).CompareTo(o2) != 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!o1.Equals(o2))
                        {
                            return false;
                        }
                    }
            }
            return true;
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count < 2)
            {
                throw new RunTimeException("Incorrect number of arguments to eq.");
            }
        }
    }
}
