/*
 * Implements hash. It takes no arguments and returns a new, empty Hashtable on every call, so
 * separate calls never share a table.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
    public class Bhash : Function
    {
        public Bhash()
            : base()
        {
            name = "hash";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {
            return new Hashtable();
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count != 0)
            {
                throw new RunTimeException("Incorrect number of arguments to make-hash-table.");
            }
        }

    }
}
