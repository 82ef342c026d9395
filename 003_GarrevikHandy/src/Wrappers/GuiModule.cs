/*
 * The script module "gui": forms built from XML and shown by the frame.
 */
using System;
using System.Collections;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Wrappers
{
	public class GuiModule : Module
	{
		public GuiModule() : base("gui")
		{
			addValue("create-form@2", new GuiAccessor(GuiAccessor.CREATE_FORM));
			addValue("select-form@1", new GuiAccessor(GuiAccessor.SELECT_FORM));
			addValue("show-frame@0", new GuiAccessor(GuiAccessor.SHOW_FRAME));
		}
	}

	public class GuiAccessor : Accessor
	{
		public const int CREATE_FORM = 1;
		public const int SELECT_FORM = 2;
		public const int SHOW_FRAME = 3;

		private readonly int fn;

		public GuiAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			HandyFrame frame = HandyFrame.getInstance();
			switch (fn)
			{
				case CREATE_FORM:
				{
					HandyForm form = GuiBuilder.createContainer((XMLElement) sexp[1]);
					form.ID = (string) sexp[0];
					frame.addForm(form);
					return form;
				}
				case SELECT_FORM:
					frame.selectForm((string) sexp[0]);
					return null;
				case SHOW_FRAME:
					frame.show();
					return null;
			}
			return null;
		}
	}
}
