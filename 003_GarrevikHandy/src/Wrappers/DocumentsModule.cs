/*
 * The script module "documents": documents, records, signers and their checks.
 */
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Wrappers
{
	public class DocumentsModule : Module
	{
		public DocumentsModule() : base("documents")
		{
		}
	}
}
