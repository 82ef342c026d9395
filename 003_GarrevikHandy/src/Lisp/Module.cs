/*
 * A named evaluation context that records imported module names and keeps its own variable table;
 * getVar returns null for names never added.
 */
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class Module : EvalContext
	{
		public Hashtable modules;
		
		private Hashtable vars = new Hashtable ();

		public Module (string name):base(name)
        {
			modules = new Hashtable ();
		}

		public virtual void importModule (string str)
		{
			modules[str] = str;
		}

		public object getVar (string name)
		{
			return vars[name];
}

		public void addVar (string key, object value)
		{
			vars[key] = value;
		}
	}
}
