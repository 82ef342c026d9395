/*
 * Holds the host's RSA public key and a lazily created random generator, and keeps a process-wide
 * table of contexts keyed by host and port. Callers build a context with createContext, store it
 * with putContext and look it up later with getContext, which returns null when nothing was stored
 * under that key.
 */
using System;
using System.Collections;
using System.Text;

using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Security.RSA;

namespace Garrevik.Handy.Net.GSL
{
	/// <summary>
	/// Contains information about connection to GSL Host.
	/// </summary>
	public class GSLContext
	{
		private static Hashtable ctxStore = new Hashtable();

		private RndGen random;
		private RSAPublic publicKey;

		private ArrayList spareContexts;

		public GSLContext()
		{
		}

		public static GSLContext getContext(String host, int port)
		{
			return (GSLContext) ctxStore[createKey(host, port)];
		}

		public static void putContext(String host, int port, GSLContext ctx)
		{
			ctxStore[createKey(host, port)] = ctx;
		}

		public static void clearCtxStore()
		{
			ctxStore.Clear();
		}

		/// <summary>
		/// Example: ("gw", 443) gives "gw:443", while a port of -1 leaves just "gw", so that entry
		/// is kept apart from any entry with a port.
		/// </summary>
		private static String createKey(String host, int port)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(host);
			if (port != -1)
				buf.Append(":").Append(port);
			return buf.ToString();
		}

		public static GSLContext createContext(RSAPublic key)
		{
			GSLContext ctx = new GSLContext();
			ctx.setPublicKey(key);
			return ctx;
		}

		public void addSpareContext(GSLContext ctx)
		{
			if (spareContexts == null)
			{
				spareContexts = new ArrayList(1);
			}
			spareContexts.Add(ctx);
		}

		public RndGen getRandomGenerator()
		{
			if (random == null)
			{
				random = CryptoFactory.getInstance().getRndGenerator();
			}
			return random;
		}

		private void setPublicKey(RSAPublic key)
		{
			if (key == null)
			{
				throw new ArgumentException("null key");
			}
			this.publicKey = key;
		}

		public RSAPublic getPublicKey()
		{
			return publicKey;
		}
	}
}
