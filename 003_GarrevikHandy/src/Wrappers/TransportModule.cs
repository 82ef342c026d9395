/*
 * The script module "transport": requests to the bank.
 */
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Wrappers
{
	public class TransportModule : Module
	{
		public TransportModule() : base("transport")
		{
		}
	}
}
