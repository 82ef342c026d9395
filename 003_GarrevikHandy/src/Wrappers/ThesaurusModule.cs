/*
 * The script module "thesaurus": the reference books and the entities' resources, kept as topics.
 */
using System.Collections;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Thesaurus;

namespace Garrevik.Handy.Wrappers
{
	/// <summary>
	/// Exposes thesaurus lookups to scripts. The module registers two functions whose "@" suffix
	/// matches the number of arguments the accessor reads. Each ThesaurusAccessor keeps a code that
	/// evaluate switches on to call the ThesaurusManager singleton.
	/// </summary>
	public class ThesaurusModule : Module
	{
		public ThesaurusModule() : base("thesaurus")
		{
			addValue("get-topic-item@2", new ThesaurusAccessor(ThesaurusAccessor.GET_TOPIC_ITEM));
			addValue("get-sorted-topic-items@3", new ThesaurusAccessor(ThesaurusAccessor.GET_SORTED_TOPIC_ITEMS));
		}
	}

	public class ThesaurusAccessor : Accessor
	{
		public const int GET_TOPIC_ITEM = 1;
		public const int GET_SORTED_TOPIC_ITEMS = 2;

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
					// Both arguments are cast to string, so a non-string argument throws
					// InvalidCastException instead of yielding null.
					return manager.getRoot().getTopicItem((string) sexp[0], (string) sexp[1]);
				case GET_SORTED_TOPIC_ITEMS:
					// (get-sorted-topic-items "path:*" "field;field" "sort-field"): one table per topic, ascending
					return manager.getSortedTopicItemsList((string) sexp[0], (string) sexp[1], (string) sexp[2], false);
			}
			return null;
		}
	}
}
