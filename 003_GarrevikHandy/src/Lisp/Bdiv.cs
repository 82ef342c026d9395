/*
 * Implements div as a left fold: the first argument is divided by each later one in turn, so (div
 * 12 2 3) gives 2. Every argument must evaluate to a boxed decimal, and a zero divisor throws
 * DivideByZeroException.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Bdiv : Function
    {
        public Bdiv()
            : base()
        {
            name = "div";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {

            decimal accumulator = (decimal)interp.evaluateSExp(sexp[0], context);
            for (int i = 1; i < sexp.Count; i++)
            {
                object thing = interp.evaluateSExp(sexp[i], context);
                accumulator /= (decimal)thing;
            }
            return accumulator;
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count < 2)
            {
                throw new RunTimeException("Incorrect number of arguments to div.");
            }
        }
    }
}
