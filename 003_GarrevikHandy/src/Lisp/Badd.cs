/*
 * Implements the add function. Every argument is evaluated once, left to right. If any result is a
 * string, all results are concatenated as text; otherwise they are summed as decimals.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;
using System.Text;

namespace Garrevik.Handy.Lisp
{

    public class Badd : Function
    {
        public Badd()
            : base()
        {
            name = "add";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {

            ArrayList evalExpressions = new ArrayList();
            bool shouldStringify = false;
            for (int i = 0; i < sexp.Count; i++)
            {

                object argument = interp.evaluateSExp(sexp[i], context);

                if (argument is string)
                {
                    // A single string anywhere switches the whole call to concatenation. For
                    // example, (add "a" 1 null) gives "a1", and null contributes nothing.
                    shouldStringify = true;
                }
                evalExpressions.Add(argument);
            }

            if (shouldStringify)
            {
                StringBuilder buf = new StringBuilder();
                for (int i = 0; i < evalExpressions.Count; i++)
                {
                    Object o = evalExpressions[i];
                    buf.Append(o != null ? o.ToString() : "");
                }
                return buf.ToString();
            }

            decimal accumulator = 0;
            for (int i = 0; i < evalExpressions.Count; i++)
            {
                Object o = evalExpressions[i];
                // Unboxing needs each value to be a boxed decimal, so a null or another numeric
                // type throws here. For example, (add 1 2 3) gives 6.
                accumulator += (decimal)o;
            }
            return accumulator;
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count < 2)
            {
                throw new RunTimeException("Incorrect number of arguments to add.");
            }
        }
    }
}
