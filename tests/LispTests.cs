// Scripts through the interpreter with the nine modules registered as the client registers them:
// built-ins, invoke and value, errors and their lines, the utils and xml-util functions, entities.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Garrevik.Handy.Core;
using Garrevik.Handy.Document;
using Garrevik.Handy.Entity;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using Garrevik.Handy.Wrappers;
using Xunit;

public class LispFixture
{
	public LispFixture()
	{
		Interpreter interp = Interpreter.getInstance();
		interp.addModule(new DocumentsModule());
		interp.addModule(new GuiModule());
		interp.addModule(new XmlModule());
		interp.addModule(new ClientInfoModule());
		interp.addModule(new CryptoModule());
		interp.addModule(new ThesaurusModule());
		interp.addModule(new TransportModule());
		interp.addModule(new UtilsModule());
		interp.addModule(new PrintModule());
		ContentTypeFactory.EntityReader = new EntityReader();
	}
}

// Run apart from every other class: the interpreter, the thesaurus, the connection settings and
// the modal loop of Mono's forms are shared by the whole process.
[CollectionDefinition("Scripts", DisableParallelization = true)]
public class ScriptsCollection : ICollectionFixture<LispFixture> { }

[Collection("Scripts")]
public class LispTests
{
	internal static object Eval(string script) { return Interpreter.getInstance().eval(script, null); }

	internal static void Bind(string name, object value) { Interpreter.getInstance().getModule("$USER$").addValue(name, value); }

	static string Show(object o)
	{
		return o is ArrayList ? "(" + string.Join(" ", Array.ConvertAll(((ArrayList)o).ToArray(), Show)) + ")" : o == null ? "nil" : o.ToString();
	}

	[Theory]
	[InlineData("(+ 1 2.5 (- 10 4 1) (* 2 3) (\\ 7 2))", "18.0")]
	[InlineData("(+ \"a\" 1 nil true)", "a1True")]
	[InlineData("(list (= 1 1.0 1) (!= 1 2) (< 1 2) (<= 2 2) (> 1 2) (>= 3 2) (& true false) (| false true) (! false))", "(True True True True False True False True True)")]
	[InlineData("(list (if (< 2 1) 1 2) (cond ((= 1 2) \"a\") (true \"b\")) (progn (return 5) 9))", "(2 b 5)")]
	[InlineData("(setf s 0) (do ((i 0 (+ i 1))) ((< i 4)) (setf s (+ s i))) (dolist (x (list 10 20)) (setf s (+ s x))) s", "36")]
	[InlineData("(do ((i 0 (+ i 1)) (j 5)) ((< i 3)) (+ j i))", "7")]
	[InlineData("(setf h (make-hash-table)) (setf (gethash \"k\" h) 1 (gethash \"j\" h) 2) (remhash \"j\" h) (list (gethash \"k\" h) (get-hash-keys h) (get-hash-values h) (get-hash-keys (clrhash h)))", "(1 (k) (1) ())")]
	[InlineData("(defun cmp (a b) (- b a)) (list (nth 1 (sort (list 3 1 2) '(cmp))) (sort (list \"b\" \"a\") '(utils::string-compare-to)))", "(2 (a b))")]
	[InlineData("(list 'abc (quote (1 2)) (eval (list \"utils::trim\" \" x \")) (typeof 1) (typeof nil) (typeof (time)) (print \"p\" 1) (println \"q\"))", "(abc (1 2) x number nil number p1 q\n)")]
	[InlineData("(module m1 (defun f (x) (+ x 1))) (module m2 (import-module m1) (defun g () (f 1))) (m2::g)", "2")]
	[InlineData("(module m3 (progn (setf w 7)) (defun g3 () w)) (m3::g3)", "7")]
	[InlineData("(list (^ \"abc\" Substring 1 1) (^ \"abc\" \"ToUpper\") (@ \"abc\" Length) (@ (list 1) \"Count\"))", "(b ABC 3 1)")]
	[InlineData("(list (utils::trim \" a \") (utils::length \"abc\") (utils::length (list 1)) (utils::substring \"abcd\" 1) (utils::substring \"abcd\" 1 3) (utils::index-of \"abab\" \"b\") (utils::index-of \"abab\" \"b\" 2) (utils::last-index-of \"abab\" \"a\"))", "(a 3 1 bcd bc 1 3 2)")]
	[InlineData("(list (utils::string-replace \"a-b\" \"-\" \"+\") (utils::string-normalize \"<a\\\"&\\\">\") (utils::to-upper-case \"ab\") (utils::to-lower-case \"AB\") (utils::split \"a;b,c\" \";,\") (utils::starts-with \"abc\" \"ab\") (utils::ends-with \"abc\" \"bc\") (utils::matches \"a1\" \"^[a-z][0-9]$\") (utils::contains \"b\" \"a; b\"))", "(a+b &lt;a&quot;&amp;&quot;&gt; AB ab (a b c) True True True True)")]
	[InlineData("(list (utils::cons (list 1 2) 3) (utils::size (list 1 2)) (utils::to-string 5) (utils::format 2 (utils::parse-number \"12.3\")) (utils::string-compare-to \"a\" \"b\"))", "((1 2 3) 2 5 12.30 -1)")]
	[InlineData("(setf b \"044525225\" k \"30101810400000000225\") (list (utils::check-account b k \"40702810938000000001\") (utils::check-account b k \"40702810938000000002\") (utils::check-account b \"\" \"40702810738000000001\") (utils::check-account b k \"40702C10538000000001\") (utils::check-account \"04452522\" \"\" \"40702810738000000001\"))", "(True False True True False)")]
	[InlineData("(list (utils::rur-sum-2-verbal \"1021.01\") (utils::rur-sum-2-verbal \"2\") (utils::uah-sum-2-verbal \"1.05\") (utils::uah-sum-2-verbal \"22.22\"))", "(Одна тысяча двадцать один рубль одна копейка Два рубля Одна гривна пять копеек Двадцать две гривны двадцать две копейки)")]
	public void ScriptsGiveTheirValues(string script, string expected)
	{
		Assert.Equal(expected, Show(Eval(script)));
	}

	[Theory]
	[InlineData("; note\n(+ 1 \"a\nb\"\n ]", 4)]
	[InlineData("(setf a\n (list 1\n", 3)]
	public void ParseErrorGivesItsLine(string script, int line)
	{
		Assert.Equal(line, Assert.Throws<ParseException>(() => Eval(script)).lineNumber());
	}

	[Fact]
	public void RunTimeErrorsCarryTracesWithLines()
	{
		RunTimeException e = Assert.Throws<RunTimeException>(() => Eval("(module e1 (defun f (x)\n (throw (+ \"bad \" x))))\n(progn\n (e1::f 1))"));
		Assert.Equal("bad 1", e.Message);
		Assert.Contains("at e1::throw(unknown.lisp:2)\r\n at $USER$::f(unknown.lisp:4)\r\n at $USER$::progn(unknown.lisp:3)", e.ToString());
		Assert.Contains("undefined function: nope@1", Assert.Throws<RunTimeException>(() => Eval("(nope 1)")).Message);
		Assert.Contains("No method Nope with 0 args", Assert.Throws<RunTimeException>(() => Eval("(^ \"a\" Nope)")).Message);
	}

	[Fact]
	public void PropertiesFilesSavedAndLoaded()
	{
		Bind("pf", Path.GetTempFileName());
		Assert.Equal("(Иван 2 nil)", Show(Eval("(utils::save-properties (utils::load-properties-str \"a=1\\nb=Иван\") pf) (setf pr (utils::load-properties pf)) (list (gethash \"b\" pr) (utils::size (get-hash-keys pr)) (utils::load-properties \"/nonexistent/x\"))")));
		File.Delete((string)Eval("pf"));
	}

	[Fact]
	public void ConnectionSettingsSetSavedAndLoadedForABank()
	{
		string dir = Config.GetBaseDir(), config = Path.Combine(dir, "77-config.xml");
		File.WriteAllText(config, "<c><Host>127.0.0.1</Host><Port>9</Port><RSAPublicExponent>3</RSAPublicExponent><RSAModulus>ab</RSAModulus></c>");
		ConnectionProperties cp = ConnectionProperties.Instance;
		string host = cp.getProperty("host"), port = cp.getProperty("port");
		try
		{
			Assert.Equal("(False 127.0.0.1 9 ab ab)", Show(Eval("(utils::load-ibank2ru-settings 77) (list (utils::has-local-settings) (utils::get-connection-property \"host\")"
				+ " (utils::get-connection-property \"port\") (utils::get-connection-property \"RSAModulus\") (gethash \"RSAModulus\" (utils::get-connection-properties)))")));
			Eval("(utils::set-connection-property \"test.note\" 5) (utils::save-connection-properties)");
			Assert.Contains("test.note=5", File.ReadAllText(Path.Combine(dir, "connection.txt")));
			Assert.Null(Eval("(utils::set-connection-property \"test.note\" nil) (utils::get-connection-property \"test.note\")"));
		}
		finally
		{
			cp.setProperty("host", host);
			cp.setProperty("port", port);
			cp.store();
			cp.load();
			File.Delete(config);
		}
	}

	static byte[] Text(string s) { return Encoding.GetEncoding(1251).GetBytes(s); }

	// An entity stream: magic, encoding, count, stream headers (offset, unread; size; type; name), the streams.
	static MemoryStream Entity(params object[] d)
	{
		MemoryStream m = new MemoryStream();
		Action<int> i4 = v => m.Write(new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
		Action<byte[]> put = b => m.Write(b, 0, b.Length);
		i4(0x45545459);
		put(Text("windows-1251\0\0" + (char)(d.Length / 3)));
		for (int i = 0; i < d.Length; i += 3)
		{
			i4(0);
			i4(((byte[])d[i + 2]).Length);
			put(Text((char)(int)d[i] + (string)d[i + 1] + "\0"));
		}
		for (int i = 2; i < d.Length; i += 3)
			put((byte[])d[i]);
		m.Position = 0;
		return m;
	}

	[Fact]
	public void EntityOfEveryStreamTypeReadBackAndDebugLinesMapped()
	{
		// Debug info: 4 entries of (line, offset), each a step from the last less one: (1, 1) (2, 13) (5, 35) (6, 55);
		// "(throw" is at 35 in the module's text.
		byte[] debug = { 0, 4, 0, 0, 0, 0, 0, 11, 2, 0, 21, 0, 0, 19 };
		MemoryStream png = new MemoryStream();
		new Bitmap(3, 2).Save(png, System.Drawing.Imaging.ImageFormat.Png);
		IList items = ContentTypeFactory.EntityReader.read(Entity(
			ResourceType.LISP_MODULE, "dbg.lisp", Text("(module dbg (defun boom (x) (if x (throw \"boom\") 1)))"),
			ResourceType.XML, "form", Text("<form title=\"Счет\">Итого</form>"),
			ResourceType.PROPERTIES, "conf", Text("name=Иван\n"),
			ResourceType.REF_XML, "ref/cur", Text("<cur id=\"currency\"><c id=\"rub\" code=\"810\"/></cur>"),
			ResourceType.IMAGE, "logo", png.ToArray(),
			ResourceType.LISP_DEBUG, "dbg.lisp", debug,
			ResourceType.JAVA_CLASS, "Main.class", new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }));
		Assert.Equal(7, items.Count);
		Assert.Null(((EntityItem)items[6]).ItemContent);   // skipped
		Bind("ex", ((EntityItem)items[1]).ItemContent);
		Assert.Equal("(Счет Итого)", Show(Eval("(list (xml-util::get-xml-attribute ex \"title\") (xml-util::get-content ex))")));
		Assert.Equal("Иван", ((Hashtable)((EntityItem)items[2]).ItemContent)["name"]);
		Assert.Equal("810", ((Topic)((EntityItem)items[3]).ItemContent).getTopicItem("rub", "code"));
		Assert.Equal(3, ((Bitmap)((EntityItem)items[4]).ItemContent).Width);
		Bind("img", ((EntityItem)items[4]).ItemContent);
		Assert.Equal(72m, Convert.ToDecimal(Eval("(^ img SetResolution 72 72.0) (@ img HorizontalResolution)")));   // float parameters
		Assert.IsType<DebugInfo>(((EntityItem)items[5]).ItemContent);
		Assert.Equal(1m, Eval("(dbg::boom false)"));
		Assert.Contains("at dbg::throw(dbg.lisp:5)", Assert.Throws<RunTimeException>(() => Eval("(dbg::boom true)")).ToString());
	}

	[Fact]
	public void LoadedEntityResourcesThroughXmlFunctions()
	{
		XMLElement form = new XMLElement();
		form.parseFromReader(new StringReader("<document TYPE=\"doc/pay\"><field ID=\"1\" NAME=\"sum\" FORMATER=\"number\" FORMATER-RULE=\"1.2d;13\"/></document>"));
		Bind("doc", new Content(form));
		Assert.Equal("(form 0 16 Банк-Клиент title sum)", Show(Eval("(setf fx (thesaurus::get-topic-item (+ \"resources:\" (@ (utils::load-entity \"handy\" \"init\" \"ru_RU\") Name)) \"login\"))"
			+ " (setf p (xml-util::get-single-node fx \"panel\")) (setf lb (nth 0 (xml-util::get-nodes p \"label\")))"
			+ " (list (xml-util::get-name fx) (xml-util::get-xml-attribute fx \"statusbar\") (utils::size (xml-util::get-children p)) (xml-util::get-xml-attribute lb \"text\")"
			+ " (gethash \"id\" (xml-util::get-attributes lb)) (xml-util::get-xml-attribute (xml-util::get-single-node (xml-util::to-xml-element doc) \"field\") \"NAME\"))")));
		Assert.Throws<RunTimeException>(() => Eval("(xml-util::to-xml-element 1)"));
	}

	[Fact]
	public void FormEventsAndLongWorkReachScripts()
	{
		Exception err = null;
		Thread t = new Thread(() =>
		{
			try
			{
				HandyForm f = GuiBuilder.createContainer(new StringReader("<form disposable='1' statusbar='0'><panel name='main'><layout><param name='cols' value='fill'/><param name='rows' value='preferred'/></layout>"
					+ "<button id='ok' text='OK'><constraints><param name='c' value='0,0,0,0'/></constraints></button></panel></form>"));
				Bind("ef", f);
				Eval("(setf hits (make-hash-table)) (defun on-ok (id form) (setf (gethash id hits) (@ form Visible))) (add-event-listener ef (list \"event-pressed\") (list \"ANY\") '(on-ok))");
				f.Show();
				Application.DoEvents();
				((Button)f.getControl("ok")).PerformClick();
				Application.DoEvents();
				Assert.Equal(true, Eval("(gethash \"ok\" hits)"));
				Assert.Equal("(3 2)", Show(Eval("(list (do-with-progress-bar \"t\" \"m\" (+ 1 2)) (do-with-splash-screen \"m\" (+ 1 1) (print \"cancel\")))")));
				f.Dispose();
			}
			catch (Exception e) { err = e; }
		});
		t.SetApartmentState(ApartmentState.STA);
		t.IsBackground = true;
		t.Start();
		Assert.True(t.Join(30000), "UI work did not finish");
		Assert.Null(err);
	}
}
