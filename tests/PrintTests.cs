// Printing from scripts: a page drawn through the print module's functions, and an opened document
// printed by the init entity's printing::print-document, both sent to the printer's file.
using System;
using System.IO;
using System.Text;
using Garrevik.Handy.Document;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using Xunit;
using static LispTests;

[Collection("Scripts")]
public class PrintTests : IDisposable
{
	readonly string file = Path.GetTempFileName(), old = ClientProperties.Instance.getProperty("printer.file");

	public PrintTests() { ClientProperties.Instance.setProperty("printer.file", file); }

	public void Dispose()
	{
		ClientProperties.Instance.setProperty("printer.file", old);
		File.Delete(file);
	}

	static string Printed(string file) { return File.ReadAllText(file, Encoding.GetEncoding(866)); }

	[Fact]
	public void PageDrawnThroughTheModuleReachesThePrinterFile()
	{
		object h = Eval("(print::new-job) (print::set-font \"Courier\" 3 12) (print::draw-string \"Итог\" 10 20)"
			+ " (print::draw-line 1 2 3 4) (print::draw-rect 5 6 7 8) (print::draw-circle 9 9 3) (print::new-page)"
			+ " (setf h (print::text-box 10 100 60 0 \"один два три четыре\" 0)) (print::finish-job) h");
		string pcl = Printed(file), e = "\u001B";
		Assert.Contains(e + "(s0P" + e + "(s10H" + e + "(s12V" + e + "(s1S" + e + "(s+3B" + e + "(s4099T", pcl);
		Assert.Contains(e + "*p20x40YИтог" + e + "%0BPA;PU1,2;PD3,4;PU" + e + "%0A" + e + "%0BPA5,6;ER7,8;PU" + e + "%0A"
			+ e + "%0BPA9,9;CI3;PU" + e + "%0A\f" + e + "*p20x224Yодин", pcl);
		Assert.True((decimal)h > 12, "the text box wraps: " + pcl);
		Assert.Contains(e + "*p20x" + (2 * (100 + (decimal)h)) + "Y", pcl);
		Assert.EndsWith(e + "E" + e + "%-12345X", pcl);
		var narrow = System.Threading.Tasks.Task.Run(() => Garrevik.Handy.Print.PclGraphicsEngine.NewInstance().FormatString("ab c", 1));
		Assert.True(narrow.Wait(5000), "a box narrower than a letter still wraps");
		Assert.Equal(new object[] { "a", "b", "c" }, narrow.Result.ToArray());
	}

	[Fact]
	public void PrintDocumentPrintsTheFieldsOfAContent()
	{
		XMLElement x = new XMLElement();
		x.parseFromReader(new StringReader("<document TYPE=\"Платеж\"><field ID=\"1\" NAME=\"sum\" DESC=\"Сумма\" FORMATER=\"number\" FORMATER-RULE=\"1.2d;13\"/>"
			+ "<field ID=\"2\" NAME=\"note\" FORMATER=\"text\" FORMATER-RULE=\"20\"/></document>"));
		Content doc = new Content(x);
		doc.Set("sum", "12.50");
		doc.Set("note", "за товар");
		Interpreter.getInstance().getModule("$USER$").addValue("pdoc", doc);
		Eval("(utils::load-entity \"handy\" \"init\" \"ru_RU\") (printing::print-document pdoc)");
		string pcl = Printed(file);
		Assert.Contains("*p80x100YПлатеж", pcl);
		Assert.Contains("Сумма: 12.50", pcl);
		Assert.Contains("note: за товар", pcl);
		Assert.Contains("ER510,", pcl);
	}
}
