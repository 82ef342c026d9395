/*
 * Implements do. The first argument lists counters, the second is a clause whose first form is the
 * loop condition, and an optional third is the body. Counters live in the caller's context, not a
 * new scope, so they remain set after the loop. The loop runs while the condition is true. The
 * result is the body's last value, or null when the body never runs or is absent.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Bdo : Function
    {
        /// <summary>
        /// Holds one parsed counter spec of the form (name [initial [step]]); any missing part
        /// stays null.
        /// </summary>
        private class Counter
        {
            public LispObject name;
            public object initial;
            public ArrayList incrementExpression;
        }

        public Bdo()
            : base()
        {
            name = "do";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {
            ArrayList counters = new ArrayList();
            ArrayList clause = (ArrayList)sexp[0];
            for (int i = 0; i < clause.Count; i++)
            {
                ArrayList counterSpec = (ArrayList)clause[i];
                if (counterSpec.Count < 1) { throw new RunTimeException("Need at least 1 arg to define counter"); }
                Counter o = new Counter();
                o.name = (LispObject)counterSpec[0];
                if (counterSpec.Count > 1)
                {
                    o.initial = counterSpec[1];
                }
                if (counterSpec.Count > 2)
                {
                    // The step has to be a list form, because a bare symbol or constant fails this
                    // cast.
                    o.incrementExpression = (ArrayList)counterSpec[2];
                }
                counters.Add(o);
            }

            clause = (ArrayList)sexp[1];
            if (clause.Count < 1) { throw new RunTimeException("Need at least 1 arg to define logical value"); }
            object booleanExpression = clause[0];
            object outcomeExpression = null;
            if (sexp.Count > 2) { outcomeExpression = sexp[2]; }

            Object value;
            // Initial values are evaluated and bound in order, so a later one can use an earlier
            // counter. A counter without an initial value is not bound here.
            for (int i = 0; i < counters.Count; i++)
            {
                Counter o = (Counter)counters[i];
                if (o.initial != null)
                {
                    value = interp.evaluateSExp(o.initial, context);
                    context.addValue(o.name.getName(), value);
                }
            }
            bool running = (bool)interp.evaluateSExp(booleanExpression, context);

            value = null;
            while (running)
            {
                if (outcomeExpression != null)
                {
                    value = interp.evaluateSExp(outcomeExpression, context);
                }

                // Steps are assigned one by one, so a later step already sees the updated earlier
                // counters. For example, ((i 0 (add i 1))) with condition (lt i 3) runs the body
                // for i equal to 0, 1 and 2 and leaves i at 3.
                for (int i = 0; i < counters.Count; i++)
                {
                    Counter o = (Counter)counters[i];
                    if (o.incrementExpression != null)
                    {
                        context.addValue(o.name.getName(), interp.evaluateSExp(o.incrementExpression, context));
                    }
                }
                running = (bool)interp.evaluateSExp(booleanExpression, context);
            }
            return value;
        }

        public override Object getValue(ArrayList args, EvalContext context)
        {
            return evaluate(Interpreter.getInstance(), args, context);
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count < 2)
            {
                throw new RunTimeException("Incorrect number of arguments to do.");
            }
        }
    }
}
