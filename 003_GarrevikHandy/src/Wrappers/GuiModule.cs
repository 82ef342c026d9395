/*
 * The script module "gui": forms built from XML and shown by the frame, the values and state of
 * their controls by id, message boxes and the file chooser.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Wrappers
{
	public class GuiModule : Module
	{
		public GuiModule() : base("gui")
		{
			// create-form takes the form id first and its XML second.
			addValue("create-form@2", new GuiAccessor(GuiAccessor.CREATE_FORM));
			addValue("get-form@1", new GuiAccessor(GuiAccessor.GET_FORM));
			addValue("select-form@1", new GuiAccessor(GuiAccessor.SELECT_FORM));
			addValue("close-form@1", new GuiAccessor(GuiAccessor.CLOSE_FORM));
			addValue("show-frame@0", new GuiAccessor(GuiAccessor.SHOW_FRAME));
			addValue("get-value@2", new GuiAccessor(GuiAccessor.GET_VALUE));
			addValue("set-value@3", new GuiAccessor(GuiAccessor.SET_VALUE));
			addValue("set-enabled@3", new GuiAccessor(GuiAccessor.SET_ENABLED));
			addValue("show-message@2", new GuiAccessor(GuiAccessor.SHOW_MESSAGE));
			addValue("choose-file@0", new GuiAccessor(GuiAccessor.CHOOSE_FILE));
		}
	}

	public class GuiAccessor : Accessor
	{
		public const int CREATE_FORM = 1;
		public const int GET_FORM = 2;
		public const int SELECT_FORM = 3;
		public const int CLOSE_FORM = 4;
		public const int SHOW_FRAME = 5;
		public const int GET_VALUE = 6;
		public const int SET_VALUE = 7;
		public const int SET_ENABLED = 8;
		public const int SHOW_MESSAGE = 9;
		public const int CHOOSE_FILE = 10;

		private readonly int fn;

		public GuiAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			// One frame instance holds every form, so forms created by one script call can be
			// fetched, selected or closed by id in later calls.
			HandyFrame frame = HandyFrame.getInstance();
			switch (fn)
			{
				case CREATE_FORM:
				{
					HandyForm form = GuiBuilder.createContainer((XMLElement) sexp[1]);
					// The id comes from the script rather than from the XML and is set before the
					// frame takes the form.
					form.ID = (string) sexp[0];
					frame.addForm(form);
					return form;
				}
				case GET_FORM:
					return frame.getForm((string) sexp[0]);
				case SELECT_FORM:
					frame.selectForm((string) sexp[0]);
					return null;
				case CLOSE_FORM:
					frame.getForm((string) sexp[0]).Close();
					return null;
				case SHOW_FRAME:
					frame.show();
					return null;
				case GET_VALUE:
				{
					Control control = ((HandyForm) sexp[0]).getControl((string) sexp[1]);
					// Check boxes and radio buttons give a boolean; any other control gives its
					// Text, so a combo box gives the text of its current entry.
					if (control is CheckBox)
						return ((CheckBox) control).Checked;
					if (control is RadioButton)
						return ((RadioButton) control).Checked;
					return control.Text;
				}
				case SET_VALUE:
				{
					Control control = ((HandyForm) sexp[0]).getControl((string) sexp[1]);
					object value = sexp[2];
					// For a check box or radio button the value must be a boolean, otherwise the
					// cast throws InvalidCastException.
					if (control is CheckBox)
						((CheckBox) control).Checked = (bool) value;
					else if (control is RadioButton)
						((RadioButton) control).Checked = (bool) value;
					else if (control is ComboBox && value is IList)
					{
						ComboBox box = (ComboBox) control;
						// A list replaces all entries, and the first is selected so the box shows
						// it; an empty list leaves nothing selected.
						box.Items.Clear();
						foreach (object item in (IList) value)
							box.Items.Add(item);
						if (box.Items.Count > 0)
							box.SelectedIndex = 0;
					}
					else
						control.Text = value == null ? "" : value.ToString();
					return null;
				}
				// The third argument must be a boolean, otherwise the cast throws.
				case SET_ENABLED:
					((HandyForm) sexp[0]).getControl((string) sexp[1]).Enabled = (bool) sexp[2];
					return null;
				case SHOW_MESSAGE:
					// The first script argument is the caption and the second the message text,
					// which is the reverse of MessageBox.Show's parameter order.
					MessageBox.Show((string) sexp[1], (string) sexp[0]);
					return null;
				case CHOOSE_FILE:
				{
					HandyFileChooser chooser = new HandyFileChooser();
					chooser.ShowDialog();
					// Nil goes back to the script when SelectedFileInfo is null, otherwise the
					// full path.
					FileInfo file = chooser.SelectedFileInfo;
					return file == null ? null : file.FullName;
				}
			}
			return null;
		}
	}
}
