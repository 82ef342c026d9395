/*
 * The script module "crypto": key stores, keys and signing.
 */
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Wrappers
{
	public class CryptoModule : Module
	{
		public CryptoModule() : base("crypto")
		{
		}
	}
}
