// Bank work from the main screen (jobs 11-15) against the bank stand-in: the scripts of the init
// entity (init::login, module main) run in the interpreter as the client runs them, on a forms
// thread; then the rules they rest on: the cache's encryption and LRU eviction, content types.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Garrevik.Handy.Core;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Gui.Comp;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Service;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using Xunit;
using static LispTests;

/// <summary>
/// All tests in the xunit collection "Scripts" run one after another, never in parallel.
/// IClassFixture gives every test in this class the same BankFixture, so its Log, Dir and Keys
/// carry over from one test to the next.
/// </summary>
[Collection("Scripts")]
public class BankWorkTests : IClassFixture<BankFixture>
{
	private readonly BankFixture fx;

	public BankWorkTests(BankFixture fx) { this.fx = fx; }

	/// <summary>
	/// Reads a control's displayed Text by form name and control id through the HandyFrame
	/// singleton. Most assertions check this on-screen text rather than what the scripts return.
	/// </summary>
	static string Value(string form, string id) { return HandyFrame.getInstance().getForm(form).getControl(id).Text; }

	/// <summary>Runs the work on a forms thread of its own, as the client's main thread.</summary>
	void Ui(Action work)
	{
		Exception err = null;
		// The exception is caught inside the thread and stored, because xunit only sees exceptions
		// thrown on the test's own thread.
		Thread t = new Thread(() => { try { work(); } catch (Exception e) { err = e; } });
		// Windows Forms expects its controls to live on a single-threaded-apartment thread.
		t.SetApartmentState(ApartmentState.STA);
		// A background thread cannot keep the test process alive if the work hangs past the
		// timeout.
		t.IsBackground = true;
		t.Start();
		// Waits at most 40 seconds. On timeout the fixture's log goes into the failure message.
		Assert.True(t.Join(40000), "the screens' work did not end\n" + fx.Log);
		// Rethrows on the test thread with the log appended and the original exception kept as the
		// inner one.
		if (err != null)
			throw new Exception(err + "\n" + fx.Log, err);
	}

	/// <summary>The login (init::login) on its form, first with a wrong store password, then with the registered key: the main screen.</summary>
	void LogIn()
	{
		Eval("(utils::load-entity \"handy\" \"common\" \"ru_RU\") (utils::load-entity \"handy\" \"init\" \"ru_RU\")");
		// Backslashes in the keystore path are doubled because the path is embedded in a script
		// string literal.
		Eval("(setf form (common::open-form \"login\" \"init\" \"login\")) (gui::set-value form \"store\" \"" + fx.Keys.Path.Replace("\\", "\\\\") + "\")"
			+ " (gui::set-value form \"store-pass\" \"wrong\") (gui::set-value form \"key\" (list \"gost2001\")) (gui::set-value form \"key-pass\" \"key-pass\") (init::login form)");
		// A wrong store password leaves the login form open with the status "Not keystore.".
		Assert.Equal("Not keystore.", Value("login", "status"));
		// Retries on the same form with the right password. LogIn asserts nothing more, so callers
		// check the main screen themselves.
		Eval("(gui::set-value form \"store-pass\" \"store-pass\") (init::login form)");
	}

	/// <summary>
	/// Counts the requests for one path by matching "request /handy/&lt;path&gt;," in the log. The
	/// trailing comma keeps, say, "ClientInfo" from also matching a longer path. The lock on fx.Log
	/// is the same one TypeOtp takes when it reads the log.
	/// </summary>
	int Requests(string path) { lock (fx.Log) return Regex.Matches(fx.Log.ToString(), "request /handy/" + path + ",").Count; }

	[Fact]
	public void MainScreenShowsTheProfileAccountsCardsAndDocuments()
	{
		Ui(() =>
		{
			LogIn();
			Assert.Equal("ООО Ромашка", Value("main", "client"));
			string accounts = Value("main", "accounts");
			Assert.Contains("АО Банк, БИК 044525225", accounts);
			Assert.Contains("40702810938000000001 Текущий 150000.00 RUR", accounts);
			Assert.Contains("42102810938000000003 Депозитный 1000000.00 RUR", accounts);
			Assert.Contains("Карта **** **** **** 1111 RUR", accounts);
			Assert.True(HandyFrame.getInstance().getForm("main").getControl("new-pay").Enabled);
			Assert.Contains("Банк работает", Value("main", "notice"));
			Assert.False(HandyFrame.getInstance().getForm("login").Visible);
		});
	}

	/// <summary>Types the one-time password into the client's modal form once it is open and presses its OK.</summary>
	void TypeOtp(Func<string, string> answer)
	{
		// Polls every 100 ms, up to 600 times, until a one-time-password form is visible and a
		// code appears in the log. The poll starts before the send that opens the modal form,
		// which then blocks the forms thread.
		new Thread(() =>
		{
			for (int i = 0; i < 600; i++, Thread.Sleep(100))
			{
				Form f = null;
				// Enumerating OpenForms while the forms thread opens or closes a form can throw
				// InvalidOperationException. That attempt is simply skipped. If several forms are
				// visible, the last one found wins.
				try { foreach (Form o in Application.OpenForms) if (o is ExtAuthForm && o.Visible) f = o; } catch (InvalidOperationException) { }
				Match m;
				// Searching right to left takes the newest code in the log, so the second send is
				// answered with its own code, not the first send's.
				lock (fx.Log) m = Regex.Match(fx.Log.ToString(), "one-time password (\\d+)", RegexOptions.RightToLeft);
				if (f == null || !m.Success)
					continue;
				// The text boxes and the menu are touched through Invoke, on the thread that owns
				// the form.
				f.Invoke((MethodInvoker)delegate
				{
					foreach (Control c in f.Controls)
						if (c is TextBox) c.Text = answer(m.Groups[1].Value);
					// The form's first menu item serves as its OK button.
					f.Menu.MenuItems[0].PerformClick();
				});
				// The poll answers once and stops. After 600 misses the thread ends without
				// answering.
				return;
			}
		}) { IsBackground = true }.Start();
	}

	[Fact]
	public void PaymentOrderCheckedSignedSentWithAOneTimePasswordAndOpened()
	{
		Ui(() =>
		{
			LogIn();
			Eval("(setf pay (main::new-payment (gui::get-form \"main\")))");
			ComboBox kind = (ComboBox)HandyFrame.getInstance().getForm("pay").getControl("kind"), acc = (ComboBox)HandyFrame.getInstance().getForm("pay").getControl("acc");
			Assert.Equal(new object[] { "Электронно", "Срочно", "Почтой" }, new ArrayList(kind.Items).ToArray());
			Assert.Equal(new object[] { "40702810938000000001" }, new ArrayList(acc.Items).ToArray());
			Eval("(gui::set-value pay \"num\" \"12\") (gui::set-value pay \"sum\" \"100.50\") (gui::set-value pay \"payee\" \"ИП Иванов\") (gui::set-value pay \"note\" \"себе\")");
			// With the payee account empty, send returns the message for a field that is not
			// filled in.
			Assert.Equal("Не заполнено поле \"Счет получателя\"", Eval("(main::send pay)"));
			Eval("(gui::set-value pay \"payee-acc\" \"4070281000000000000X\")");
			// A letter among the account digits gives the message for a field filled in wrongly.
			Assert.Equal("Неверно заполнено поле \"Счет получателя\"", Eval("(main::send pay)"));
			Eval("(gui::set-value pay \"payee-acc\" \"40702810000000000009\")");
			// The answer never equals the code: a code of 111111 is answered with 222222, and any
			// other code with 111111. This forces the wrong-password path.
			TypeOtp(otp => otp == "111111" ? "222222" : "111111");
			Assert.Equal("Неверный одноразовый пароль", Eval("(main::send pay)"));
			TypeOtp(otp => otp);
			// A nil result from send means the document went through.
			Assert.Null(Eval("(main::send pay)"));
			Assert.StartsWith("Документ 1: Принят банком", Value("main", "status"));
			Assert.Equal("1: doc/pay, Принят банком", Value("main", "docs"));
			// The stored document is read as Windows-1251 text.
			string stored = File.ReadAllText(Path.Combine(fx.Dir, "data/docs/1.doc"), Encoding.GetEncoding(1251));
			// Per these checks, the file holds key=value lines, with the amount under 3 and the
			// note under 8.
			Assert.Contains("\n3=100.50\n", stored);
			Assert.Contains("\n8=себе\n", stored);
			Eval("(main::open-document (gui::get-form \"main\"))");
			Assert.Equal("Состояние: Принят банком", Value("doc", "state"));
			Assert.Contains("Сумма: 100.50\nПолучатель: ИП Иванов\n", Value("doc", "text"));
			Assert.Contains("ООО Ромашка, ключ gost2001-1", Value("doc", "signers"));
			// Each history line is trimmed and its first 20 characters are cut off, leaving only
			// the event text. The three events are checked in order.
			Assert.Equal(new[] { "Создан", "Подписан ООО Ромашка", "Принят банком" }, Array.ConvertAll(Value("doc", "history").Trim().Split('\n'), l => l.Trim().Substring(20)));
			// The attachments text is a label followed by the receipt file's path.
			string receipt = Value("doc", "attachments").Substring("Квитанция: ".Length).Trim();
			Assert.Contains("документ 1 (doc/pay) принят банком", File.ReadAllText(receipt, Encoding.GetEncoding(1251)));
			File.Delete(receipt);
			string printed = Path.Combine(fx.Dir, "printer.pcl"), old = ClientProperties.Instance.getProperty("printer.file");
			// Printing goes to a file in the fixture directory. The old printer.file setting is
			// put back right after the print call.
			ClientProperties.Instance.setProperty("printer.file", printed);
			Eval("(main::on-doc-event \"print\" (gui::get-form \"doc\"))");   // the opened document's print button
			ClientProperties.Instance.setProperty("printer.file", old);
			Assert.Contains("100.50", File.ReadAllText(printed, Encoding.GetEncoding(1251)));
		});
	}

	[Fact]
	public void OfflineTheCachedProfileIsServedAndNothingCachedIsNotFound()
	{
		Ui(() =>
		{
			LogIn();
			// Counts the profile requests before going offline.
			int asked = Requests("ClientInfo");
			// Clearing the client field means the offline refresh must fill it in again for the
			// next assert to pass.
			Eval("(setf main (gui::get-form \"main\")) (main::toggle-online main) (gui::set-value main \"client\" \"\")");
			try
			{
				Assert.False((bool)Eval("(transport::is-online)"));
				Eval("(main::load-profile main) (main::refresh main)");
				Assert.Equal("ООО Ромашка", Value("main", "client"));
				// An unchanged request count shows that the profile came from the cache, not from
				// the server.
				Assert.Equal(asked, Requests("ClientInfo"));
				Hashtable p = new Hashtable { { "RID", "99" }, { "Format", "gzip" } };
				// A document that was never cached gives null while offline.
				Assert.Null(CacheManager.getInstance().Get(new Request("GET_DOCUMENT", p, null)));
			}
			finally { Eval("(main::toggle-online main)"); }
			// The finally block toggled the client back online.
			Assert.True((bool)Eval("(transport::is-online)"));
		});
	}

	[Fact]
	public void CacheFilesAreEncryptedAndTheLeastRecentlyUsedIsEvicted()
	{
		// The login runs on the forms thread; the cache checks below run on the test thread.
		Ui(LogIn);
		// a response kept in the cache's file is not readable there, and comes back whole
		CacheRepository repo = new CacheRepository { Path = Path.Combine(fx.Dir, "cache") };
		XMLElement xml = new XMLElement();
		xml.parseFromReader(new StringReader("<client name=\"Секрет\"/>"));
		repo.Put("k1", new Response("GET_CLIENT_INFO", xml, "xml", "0"));
		byte[] file = File.ReadAllBytes(Path.Combine(fx.Dir, "cache/k1.dat"));
		// Decoding the cache file as Windows-1251 must not reveal the plain attribute value.
		Assert.DoesNotContain("Секрет", Encoding.GetEncoding(1251).GetString(file));
		// Reading the entry back through the repository restores the original XML.
		Assert.Equal("Секрет", ((XMLElement)repo.Get("k1").getData()).getStringAttribute("name"));
		// LRU: over its size the cache drops the file used longest ago
		string dir = Path.Combine(fx.Dir, "lru");
		Directory.CreateDirectory(dir);
		// Four 100-byte files go in against a 250-byte limit. f0 is read just before f3 is put,
		// which leaves f1 as the file used longest ago. The test expects f1 gone from both the
		// cache and the disk, and 300 bytes left (f0, f2, f3).
		LRUCache lru = new LRUCache(null) { MaxSize = 250 };
		FileInfo[] f = new FileInfo[4];
		for (int i = 0; i < 4; i++)
		{
			File.WriteAllBytes(Path.Combine(dir, "f" + i), new byte[100]);
			f[i] = new FileInfo(Path.Combine(dir, "f" + i));
			if (i == 3)
				lru.Get("f0");
			lru.Put("f" + i, f[i]);
		}
		Assert.NotNull(lru.Get("f0"));
		Assert.Null(lru.Get("f1"));
		Assert.False(File.Exists(f[1].FullName));
		Assert.Equal(300, lru.Size);
		// a key written again counts its new file, as the cache's repository rewrites it
		File.WriteAllBytes(f[0].FullName, new byte[150]);
		// f0 is rewritten as 150 bytes and put again, so the size becomes 300 - 100 + 150 = 350.
		lru.Put("f0", f[0]);
		Assert.Equal(350, lru.Size);
		// the list's date fields are left out of its cache key
		CacheManager cm = CacheManager.getInstance();
		// The entry is added with one BDate and found again with a different BDate, but a
		// different non-date field misses.
		cm.Add(new Request("DOC_LIST", new Hashtable { { "BDate", "01.01.2024" } }, null), new Response("DOC_LIST", xml, "xml", "0"));
		Assert.NotNull(cm.Get(new Request("DOC_LIST", new Hashtable { { "BDate", "02.02.2024" } }, null)));
		Assert.Null(cm.Get(new Request("DOC_LIST", new Hashtable { { "Other", "1" } }, null)));
	}

	static object Read(string type, string text)
	{
		// Encodes the text as Windows-1251 and hands a reader over it to the factory together with
		// the type name.
		return ContentTypeFactory.objectFromReader(type, new StreamReader(new MemoryStream(Encoding.GetEncoding(1251).GetBytes(text)), Encoding.GetEncoding(1251)));
	}

	[Fact]
	public void ContentTypesAsTheClientReadsThem()
	{
		// The first block carries code=0. The SGS value holds escaped line breaks (a literal
		// backslash-n in the data), and the test expects its o=A line to become the signer's
		// owner.
		Hashtable ok = (Hashtable)Read("multi-response", "code=0\n\nID=5\nSGS=g=1\\no=A\\ni=k\\n\\n#\n\n");
		Assert.Equal("A", ((Garrevik.Handy.Document.SignerInfo)((ArrayList)ok["SGS"])[0]).getOwner());
		// A nonzero code makes reading throw, with the msg line as the exception message.
		Assert.Equal("Подпись неверна", Assert.Throws<Exception>(() => Read("multi-response", "code=1\nmsg=Подпись неверна\n\n")).Message);
		Hashtable refs = (Hashtable)Read("ref-list", "ID=1\n\nM=a\n\nM=b\n\n\n");
		// Under ID 1 the test expects the later M value, b.
		Assert.Equal("b", ((Hashtable)refs["1"])["M"]);
		// A lone line break gives an empty table.
		Assert.Empty((Hashtable)Read("ref-list", "\n"));
		// For raw-doc the test expects the first ST value, x.
		Assert.Equal("x", ((Hashtable)Read("raw-doc", "ST=x\n\nST=y\n\n"))["ST"]);
		// The type name "Xml" is rejected with ArgumentException.
		Assert.Throws<ArgumentException>(() => Read("Xml", "<a/>"));
	}
}
