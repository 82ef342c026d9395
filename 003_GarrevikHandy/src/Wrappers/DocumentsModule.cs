/*
 * The script module "documents": documents, records, signers and their checks.
 */
using System.Collections;
using Garrevik.Handy.Core;
using Garrevik.Handy.Document;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Security;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Wrappers
{
	public class DocumentsModule : Module
	{
		public DocumentsModule() : base("documents")
		{
			addValue("new-document@1", new DocumentsAccessor(DocumentsAccessor.NEW_DOCUMENT));
			addValue("get-fields@1", new DocumentsAccessor(DocumentsAccessor.GET_FIELDS));
			addValue("get-field@2", new DocumentsAccessor(DocumentsAccessor.GET_FIELD));
			addValue("set-field@3", new DocumentsAccessor(DocumentsAccessor.SET_FIELD));
			addValue("check@1", new DocumentsAccessor(DocumentsAccessor.CHECK));
			addValue("sign@1", new DocumentsAccessor(DocumentsAccessor.SIGN));
			addValue("records@1", new DocumentsAccessor(DocumentsAccessor.RECORDS));
		}
	}

	public class DocumentsAccessor : Accessor
	{
		public const int NEW_DOCUMENT = 1;
		public const int GET_FIELDS = 2;
		public const int GET_FIELD = 3;
		public const int SET_FIELD = 4;
		public const int CHECK = 5;
		public const int SIGN = 6;
		public const int RECORDS = 7;

		private readonly int fn;

		public DocumentsAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			switch (fn)
			{
				case NEW_DOCUMENT:
				{
					// (new-document "doc/x"): its form is item doc/x of the thesaurus topic resources:x, as ContentTypeFactory finds it
					string type = (string) sexp[0];
					Document.Document doc = new Document.Document((XMLElement) ThesaurusManager.getInstance()
						.getTopic("resources:" + type.Substring(4)).getItem(type));
					doc.setSigners(new ArrayList());
					return doc;
				}
				case GET_FIELDS:
					return content(sexp[0]).keys();
				case GET_FIELD:
					return content(sexp[0]).Get((string) sexp[1]);
				case SET_FIELD:
					content(sexp[0]).Set((string) sexp[1], sexp[2] == null ? null : sexp[2].ToString());
					return null;
				case CHECK:
				{
					// nil, or the message naming the first field missing or written wrongly
					Content c = content(sexp[0]);
					string name = c.checkRequiredField();
					if (name != null)
						return "Не заполнено поле \"" + c.getDescription(name) + "\"";
					name = c.checkSyntax();
					return name == null ? null : "Неверно заполнено поле \"" + c.getDescription(name) + "\"";
				}
				case SIGN:
					// the signature of the encoded form by the selected key, in hex
					return Utils.bytesToHex(CryptoHelper.getEngine().sign(content(sexp[0]).getEncoded()));
				case RECORDS:
				{
					// the items of a list, or of a ref-list in their order
					if (sexp[0] is ContentList)
						return ((ContentList) sexp[0]).getItems();
					Hashtable refs = (Hashtable) sexp[0];
					ArrayList items = new ArrayList();
					for (int i = 0; refs.ContainsKey(i.ToString()); i++)
						items.Add(refs[i.ToString()]);
					return items;
				}
			}
			return null;
		}

		private static Content content(object o)
		{
			return o is Document.Document ? ((Document.Document) o).getContent() : (Content) o;
		}
	}
}
