/*
 * Base factory: createSocket returns null unless overridden, and getDefault lazily creates one
 * shared DefaultSocketFactory.
 */
using System.Collections;
using Garrevik.Handy.Net.GSL;

namespace Garrevik.Handy.Net
{
	public class SocketFactory
	{
		private static SocketFactory theFactory;

		protected Hashtable attributes = new Hashtable();

		protected SocketFactory()
		{ }

		public virtual GSLSocket createSocket(string host, int port)
		{
			return null;
		}

		public virtual SocketFactory getDefault()
		{
			if (theFactory == null)
				theFactory = new DefaultSocketFactory();
			return theFactory;
		}

		public void setAttribute(string name, object value)
		{
			// Null names or values are ignored rather than stored.
			if (name != null && value != null)
				attributes[name] = value;
		}
	}
}
