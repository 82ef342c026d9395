/*
 * Implements clrhash. It evaluates its single argument, which must be a Hashtable, empties it in
 * place and returns the same table, so every reference to that table sees the clearing.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
    public class Bclrhash : Function
    {
        public Bclrhash()
            : base()
        {
            name = "clrhash";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext ctx)
        {
            Hashtable hash = (Hashtable)interp.evaluateSExp(sexp[0], ctx);
            hash.Clear();
            return hash;
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count != 1)
            {
                throw new RunTimeException("Incorrect number of arguments to clrhash.");
            }
        }
    }
}
