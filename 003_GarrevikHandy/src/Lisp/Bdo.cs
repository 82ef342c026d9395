using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Bdo : Function
    {
        private class Counter
        {
            public LispObject name;
            public object initial;
            public ArrayList inсrementExpression;
        }

        public Bdo()
            : base()
        {
            name = "do";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {
            ArrayList counters = new ArrayList();
            ArrayList lst1 = (ArrayList)sexp[0];
            for (int i = 0; i < lst1.Count; i++)
            {
                ArrayList lst2 = (ArrayList)lst1[i];
                if (lst2.Count < 1) { throw new RunTimeException("Need at least 1 arg to define counter"); }
                Counter o = new Counter();
                o.name = (LispObject)lst2[0];
                if (lst2.Count > 1)
                {
                    o.initial = lst2[1];
                }
                if (lst2.Count > 2)
                {
                    o.inсrementExpression = (ArrayList)lst2[2];
                }
                counters.Add(o);
            }

            lst1 = (ArrayList)sexp[1];
            if (lst1.Count < 1) { throw new RunTimeException("Need at least 1 arg to define logical value"); }
            object booleanExpression = lst1[0];
            object outcomeExpression = null;
            if (sexp.Count > 2) { outcomeExpression = sexp[2]; }

            Object value;
            for (int i = 0; i < counters.Count; i++)
            {
                Counter o = (Counter)counters[i];
                if (o.initial != null)
                {
                    value = interp.evaluateSExp(o.initial, context);
                    context.addValue(o.name.getName(), value);
                }
            }
            bool counter = (bool)interp.evaluateSExp(booleanExpression, context);

            value = null;
            while (counter)
            {
                if (outcomeExpression != null)
                {
                    value = interp.evaluateSExp(outcomeExpression, context);
                }

                for (int i = 0; i < counters.Count; i++)
                {
                    Counter o = (Counter)counters[i];
                    if (o.inсrementExpression != null)
                    {
                        context.addValue(o.name.getName(), interp.evaluateSExp(o.inсrementExpression, context));
                    }
                }
                counter = (bool)interp.evaluateSExp(booleanExpression, context);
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
