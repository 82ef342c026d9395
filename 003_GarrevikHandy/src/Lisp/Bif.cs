/*
 * Implements if with a boolean test, a then form and an optional else form. Only the chosen branch
 * is evaluated.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;

namespace Garrevik.Handy.Lisp
{
    public class Bif : Function
    {
        public Bif()
            : base()
        {
            name = "if";
        }

        public override Object evaluate(Interpreter interp, System.Collections.ArrayList sexp, EvalContext context)
        {
            // A non-boolean test throws on this cast instead of being treated as true or false.
            bool result = (bool)interp.evaluateSExp(sexp[0], context);
            if (result)
            {
                return interp.evaluateSExp(sexp[1], context);
            }
            else if (sexp.Count == 3)
            {
                return interp.evaluateSExp(sexp[2], context);
            }
            // A false test with no else form gives null.
            return null;
        }

        public override Object getValue(System.Collections.ArrayList args, EvalContext context)
        {
            return evaluate(Interpreter.getInstance(), args, context);
        }

        public override void verifyArguments(System.Collections.ArrayList sexp)
        {
            // Both (if test then) and (if test then else) are accepted; any other argument count
            // throws.
            if (sexp.Count != 2 && sexp.Count != 3)
            {
                throw new RunTimeException("Incorrect number of arguments to if.");
            }
        }
    }
}
