// The gui, crypto and transport modules (login from the client, issue 7): scripts evaluated with the
// modules registered as HandyClient.Main registers them, against the bank stand-in.
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Util.Xml;
using Xunit;
using static LispTests;

[Collection("Scripts")]
public class ModuleTests : IClassFixture<BankFixture>
{
	private readonly BankFixture fx;

	public ModuleTests(BankFixture fx) { this.fx = fx; }

	[Fact]
	public void FormControlsAreReadSetAndEnabledById()
	{
		XMLElement xml = new XMLElement();
		xml.parseFromReader(new StringReader("<form><panel name='p'><layout><param name='cols' value='fill'/><param name='rows' value='preferred,preferred,preferred,preferred'/></layout>"
			+ "<textfield id='t'><constraints><param name='c' value='0,0,0,0'/></constraints></textfield>"
			+ "<checkbox id='c' text='C'><constraints><param name='c' value='0,1,0,1'/></constraints></checkbox>"
			+ "<choice id='k'><constraints><param name='c' value='0,2,0,2'/></constraints></choice>"
			+ "<checkbox id='r' text='R' group='g'><constraints><param name='c' value='0,3,0,3'/></constraints></checkbox></panel></form>"));
		Bind("xml", xml);
		HandyForm form = (HandyForm)Eval("(setf f (gui::create-form \"modules\" xml)) (gui::set-value f \"t\" \"text\") (gui::set-value f \"c\" true)"
			+ " (gui::set-value f \"k\" (list \"a\" \"b\")) (gui::set-value f \"r\" true) (gui::set-enabled f \"t\" false) (gui::get-form \"modules\")");
		Assert.Equal(new ArrayList { "text", true, "a", true }, (ArrayList)Eval("(list (gui::get-value f \"t\") (gui::get-value f \"c\") (gui::get-value f \"k\") (gui::get-value f \"r\"))"));
		Assert.Equal("R", form.getControl("r").Text);
		Assert.False(form.getControl("t").Enabled);
		Assert.Equal(2, ((ComboBox)form.getControl("k")).Items.Count);
		form.Dispose();
	}

	[Fact]
	public void KeyIsGeneratedIntoANewStoreSelectedAndSigns()
	{
		string store = Path.Combine(fx.Dir, "new.keys");
		Bind("store", store);
		Hashtable pub = (Hashtable)Eval("(crypto::generate-key store \"sp\" \"k1\" \"kp\" \"GOST R 34.10-2001\")");
		Assert.Equal("GOST R 34.10-2001", pub["algorithm"]);
		Assert.True(((string)pub["Qx"]).Length > 32);
		Assert.Equal("Not keystore.", Eval("(crypto::load-keystore store \"wrong\")"));
		Assert.Equal(new ArrayList { "k1" }, Eval("(crypto::load-keystore store \"sp\") (crypto::get-key-aliases)"));
		Assert.Null(Eval("(crypto::select-key \"k1\" \"kp\")"));
		Assert.NotEqual(Eval("(crypto::sign \"a\")"), Eval("(crypto::sign \"b\")"));
		Assert.Throws<RunTimeException>(() => Eval("(crypto::generate-key store \"sp\" \"k2\" \"kp\" \"RSA\")"));
		// the login's button makes one too, and its message names the public key's file
		Eval("(utils::load-entity \"handy\" \"common\" \"ru_RU\") (utils::load-entity \"handy\" \"init\" \"ru_RU\") (setf form (common::open-form \"login\" \"init\" \"login\"))"
			+ " (gui::set-value form \"store\" store) (gui::set-value form \"store-pass\" \"sp\") (gui::set-value form \"key-pass\" \"kp\") (gui::set-value form \"alias\" \"k3\") (init::new-key form)");
		string file = (string)Eval("(+ (utils::get-program-dir) \"/k3.properties\")");
		Assert.Equal("Ключ создан. Открытый ключ для банка: " + file, HandyFrame.getInstance().getForm("login").getControl("status").Text);
		File.Delete(file);
	}

	[Fact]
	public void StatusBarTakesTheColourOfTheOnlineState()
	{
		XMLElement xml = new XMLElement();
		xml.parseFromReader(new StringReader("<form statusbar='1'/>"));
		Bind("xml", xml);
		HandyForm form = (HandyForm)Eval("(gui::create-form \"state\" xml)");
		Eval("(transport::set-online false)");
		Assert.Equal(HandyThemeConstants.OFFLINE_STATUS_COLOR, form.Controls[0].BackColor);
		Eval("(transport::set-online true)");
		Assert.Equal(HandyThemeConstants.ONLINE_STATUS_COLOR, form.Controls[0].BackColor);
		form.Dispose();
	}

	[Fact]
	public void GeneratedKeyLogsInOnceRegisteredAndReadsTheServices()
	{
		Bind("store", Path.Combine(fx.Dir, "login.keys"));
		Bind("registered", Path.Combine(fx.Dir, "data/keys/k7.properties"));
		Eval("(setf pub (crypto::generate-key store \"sp\" \"k7\" \"kp\" \"GOST R 34.10-2001\")) (crypto::load-keystore store \"sp\")"
			+ " (crypto::select-key \"k7\" \"kp\") (transport::init-client \"handy\")");
		Assert.Equal(new ArrayList { "2", "Ключ k7 не зарегистрирован" },
			Eval("(setf r (transport::request \"GET_SERVICES\" nil)) (list (transport::response-code r) (transport::response-data r))"));
		Eval("(utils::save-properties pub registered)");
		Assert.Equal("0", Eval("(setf r (transport::request \"GET_SERVICES\" nil)) (transport::response-code r)"));
		Eval("(transport::add-services (transport::response-data r))");
		Assert.Equal("0", Eval("(transport::response-code (transport::request \"GET_RESOURCE\" (utils::load-properties-str \"RID=entity/demo\")))"));
		Assert.Equal("Здравствуйте, x", Eval("(utils::get-server-entity \"demo\") (demo::greet \"x\")"));
		Assert.Equal(true, Eval("(transport::is-online)"));
	}
}
