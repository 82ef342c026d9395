/*
 * Implements gt for exactly two arguments, with the count enforced through numArguments. Both must
 * evaluate to boxed decimals, and the result is a boxed boolean; for example, (gt 3 2) gives true.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
    public class Bgt : Function
    {
        public Bgt()
            : base()
        {
            name = "gt";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {
            decimal first = (decimal)interp.evaluateSExp(sexp[0], context);
            decimal second = (decimal)interp.evaluateSExp(sexp[sexp.Count - 1], context);

            return first > second;
        }

        public override int numArguments()
        {
            return 2;
        }
    }
}
