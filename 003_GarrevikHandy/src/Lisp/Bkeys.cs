/*
 * Returns a hash table's keys in a new ArrayList; an argument that is not a Hashtable throws.
 */
using System.Collections;

namespace Garrevik.Handy.Lisp
{
    /// <summary>
    /// Класс реализует функцию Lisp, возвращающую список ключей хеша.
    /// </summary>
    public class Bkeys : Function
    {
        public Bkeys()
            : base("get-hash-keys")
        { }

        public override object evaluate(Interpreter interp, System.Collections.ArrayList sexp, EvalContext context)
        {
            object o = interp.evaluateSExp(sexp[0], context);
            if (!(o is Hashtable))
                throw new RunTimeException("Incorrect arg in 'get-hash-keys'" + o);
            Hashtable hash = (o as Hashtable);
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            // The list is a snapshot, so later changes to the table do not alter it. Its order is
            // whatever order the Hashtable enumerates.
            list.AddRange(hash.Keys);
            return list;
        }
    }
}
