// Stand-in for an HTML view (the "html" tag of GuiBuilder): no HTML renderer is rebuilt here,
// the control shows the document's text with its tags stripped.
using System.Net;
using System.Text.RegularExpressions;

namespace Garrevik.Handy.Windows.Forms
{
	public class WebBrowser : System.Windows.Forms.Label
	{
		public string DocumentText
		{
			set { Text = WebUtility.HtmlDecode(Regex.Replace(value, "<[^>]*>", "")); }
		}
	}
}
