/*
 * Implements two-argument and. The second argument is evaluated only when the first is true, and
 * both must evaluate to booleans or the cast throws.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
    public class Band : Function
    {
        public Band()
            : base()
        {
            name = "and";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {
            bool evaluatedFirst = (bool)interp.evaluateSExp(sexp[0], context);
            if (!evaluatedFirst)
            {
                return false;
            }

            // The exact count of two, enforced through numArguments, makes the last element the
            // second argument.
            bool evaluatedSecond = (bool)interp.evaluateSExp(sexp[sexp.Count - 1], context);
            return evaluatedSecond && evaluatedFirst;
        }

        public override int numArguments()
        {
            return 2;
        }
    }
}
