/*
 * The script module "thesaurus": the reference books and the entities' resources, kept as topics.
 */
using System.Collections;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Thesaurus;

namespace Garrevik.Handy.Wrappers
{
	public class ThesaurusModule : Module
	{
		public ThesaurusModule() : base("thesaurus")
		{
			addValue("get-topic-item@2", new ThesaurusAccessor(ThesaurusAccessor.GET_TOPIC_ITEM));
		}
	}

	public class ThesaurusAccessor : Accessor
	{
		public const int GET_TOPIC_ITEM = 1;

		private readonly int fn;

		public ThesaurusAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			ThesaurusManager manager = ThesaurusManager.getInstance();
			switch (fn)
			{
				case GET_TOPIC_ITEM:
					return manager.getRoot().getTopicItem((string) sexp[0], (string) sexp[1]);
			}
			return null;
		}
	}
}
