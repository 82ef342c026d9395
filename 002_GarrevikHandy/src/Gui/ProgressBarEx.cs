// The progress bar of ProgressBarForm: the desktop ProgressBar under the name the form uses.
namespace Garrevik.Handy.Gui
{
	public class ProgressBarEx : System.Windows.Forms.ProgressBar
	{
	}
}
