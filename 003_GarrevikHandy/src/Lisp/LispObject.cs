/*
 * Holds one named script symbol as built by the parser: its name, an optional module qualifier,
 * and the line, offset and source name used to locate it, plus a value slot that setValue fills
 * and getValue returns.
 */
using System.Collections;

namespace Garrevik.Handy.Lisp
{
	public class LispObject
	{
		protected string name;
		protected string type;
		protected string description;
		protected string module;
		protected object value;
		protected int lineno;

		public int offset;
		protected string sourceName;

        public LispObject(string name)
        {
			this.name = name;
        }

		public string getDescription ()
		{
			return description;
		}

		public void setDescription (string description)
		{
			this.description = description;
		}

		public string getModule ()
		{
			return module;
		}

		public void setModule (string module)
		{
			this.module = module;
		}

		public string getName ()
		{
			return name;
		}

		public string getType ()
		{
			return type;
		}

		public int getLineno ()
		{
			return lineno;
    }

		public void setLineno (int lineno)
		{
			this.lineno = lineno;
    }

		public void setType (string type)
		{
			this.type = type;
		}

		/// <summary>
		/// Takes args[0]; an empty list throws, and any further elements are ignored.
		/// </summary>
		public void setValue (ArrayList args, EvalContext context)
		{
			value = args[0];
		}

		public object getValue (ArrayList args, EvalContext context)
		{
			return value;
		}

		public void setOffset (int offset)
		{
			this.offset = offset;
		}

		public int getOffset ()
		{
			return offset;
		}

		/// <summary>
		/// The copy carries name, type and description only; module, value, line, offset and source
		/// name start at their defaults.
		/// </summary>
		public object clone ()
		{
			LispObject aClone = new LispObject (name);
			aClone.name = this.name;
			aClone.type = type;
			aClone.description = description;
			return aClone;
		}

		public void setSourceName (string sourceName)
		{
			this.sourceName = sourceName;
    }

		public string getSourceName ()
		{
			return sourceName;
    }
  }
}
