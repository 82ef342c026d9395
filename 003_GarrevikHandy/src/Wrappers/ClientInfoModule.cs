/*
 * The script module "client-info": the client profile.
 */
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Wrappers
{
	public class ClientInfoModule : Module
	{
		public ClientInfoModule() : base("client-info")
		{
		}
	}
}
