/*
 * Implements gethash, with the key as the first argument and the hash table as the second. A
 * missing key returns null, and a second argument that is not a Hashtable throws. setValue is the
 * assignment side: it takes key, table and value in that order and replaces any existing entry for
 * the key.
 */
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{

    public class Bgethash : Function
    {
        public Bgethash()
            : base()
        {
            name = "gethash";
        }

        public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
        {
            object firstArg = interp.evaluateSExp(sexp[0], context);
            object secondArg = interp.evaluateSExp(sexp[1], context);

            if (secondArg is Hashtable)
            {
                Hashtable hashTable = (Hashtable)secondArg;
                if (hashTable == null)
                {
                    throw new RunTimeException("gethash. Invalid second param " + hashTable);
                }
                return hashTable[firstArg];
            }
            else
            {
                throw new RunTimeException("gethash. Invalid second param " + secondArg);
            }
        }

        public override void verifyArguments(ArrayList sexp)
        {
            if (sexp.Count != 2)
            {
                throw new System.Exception("Incorrect number of arguments to gethash.");
            }
        }

        public override void setValue(ArrayList args, EvalContext context)
        {
            // Unlike in evaluate, these positions are used as given and are not evaluated here.
            Hashtable hash = (Hashtable)args[1];
            object key = args[0];
            object value = args[2];
            hash[key] = value;
        }
    }
}
