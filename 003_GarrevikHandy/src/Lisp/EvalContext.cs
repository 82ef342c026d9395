/*
 * Provides a named scope of variable bindings chained to an optional parent. Lookups check this
 * scope's table and then walk up through the parents, and alias mappings resolve the same way. A
 * child context takes its parent's name, so a lookup of the module by name still finds the
 * enclosing module.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class EvalContext
	{
		private String name;
		private Hashtable content;
		private Hashtable map;
		private EvalContext parent = null;

		public EvalContext(String name)
		{
			this.name = name;
			parent = null;
			content = new Hashtable();
			map     = null;
		}

		public EvalContext(EvalContext context)
		{
			this.name = context.getName();
			parent = context;
			content = new Hashtable();
			map        = null;
		}

		public String getName() 
		{
			return name;
		}

		public void addMapping(String name, String alias)
		{
			if (map == null)
			{
				map = new Hashtable();
			}
			// Aliases are consulted only by getLispObject; getValue uses the name as given.
			map[name] = alias;
		}

		private String resolveMapping(String name)
		{
			if (map != null)
			{
				String n = (String) map[name];
				if (n != null)
				{
					return n;
				}
			}
			if (parent == null)
			{
				return name;
			}
			return parent.resolveMapping(name);
		}

		public LispObject getLispObject(String name) 
		{
			name = resolveMapping(name);
			return (LispObject) getValue(name);
		}

		public Object getValue(String name) 
		{
			Object o = content[name];
			// A stored null can't be told apart from a missing key, which is why addValue removes
			// the key instead of storing null.
			if (o != null)
			{
				return o;
			}
			if (parent == null)
			{
				return null;
			}
			return parent.getValue(name);
		}

		public void addValue(String key, System.Object value) 
		{
			if (value == null)
			{
				content.Remove(key);
				return;
			}
			content[key] = value;

		}
		private EvalContext getParent()
		{
			return parent;
		}
	}
}
