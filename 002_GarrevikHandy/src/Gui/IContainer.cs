// The small contracts the forms share: a container laid out by a TableLayout, a form that takes
// script event handlers and the form-closed delegate (raised with the form's id).
using System.Windows.Forms;

namespace Garrevik.Handy
{
	public interface IContainer
	{
		void Add(Control comp, object constraints);
		void setLayout(Gui.TableLayout layout);
		Gui.TableLayout getLayout();
		void doLayout();
	}
}

namespace Garrevik.Handy.Gui
{
	public interface IDispatcher
	{
		void registerEventHandler(HandyEventHandler eh);
	}

	public delegate void FormClose(object sender);
}
