/*
 * The script module "print": printing.
 */
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Wrappers
{
	public class PrintModule : Module
	{
		public PrintModule() : base("print")
		{
		}
	}
}
