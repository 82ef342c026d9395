/*
 * Exception for handshake and protocol failures; because it derives from IOException, handlers for
 * IOException also catch it. The root cause is kept in its own field, not as InnerException.
 */
using System;
using System.IO;

namespace Garrevik.Handy.Net.GSL
{
	public class GSLException : IOException
	{
		private Exception rootCause;

		public GSLException() {}

		public GSLException(String message) : base(message) {}

		public GSLException(String message, Exception rootCause) : base(message)
		{
			this.rootCause = rootCause;
		}

		public GSLException(Exception rootCause)
		{
			this.rootCause = rootCause;
		}

		public Exception getRootCause()
		{
			return this.rootCause;
		}
	}
}
