// Forms under Mono and Xvfb: a form built from XML, its events, the frame's form stack, the
// progress and splash forms, the masked text box, scrolling. Each test runs on its own STA thread.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Net;
using Xunit;

public class GuiTests
{
	// a form's status bar listens to the network manager, which the client starts before any form
	static GuiTests() { NetworkManager.getInstance(5).EnableRaisingEvents = false; }

	static void Ui(Action a)
	{
		Exception err = null;
		Thread t = new Thread(() => { try { a(); } catch (Exception e) { err = e; } });
		t.SetApartmentState(ApartmentState.STA);
		t.IsBackground = true;
		t.Start();
		Assert.True(t.Join(30000), "UI work did not finish");
		if (err != null) throw new Exception("UI thread: " + err, err);
	}

	class Recorder : HandyEventHandler
	{
		public ArrayList seen = new ArrayList();
		public Recorder(string[] events) : base("h", events, new string[] { "ANY" }) { }
		public override void processEvent(string nameEl, object form) { seen.Add(nameEl); }
	}

	const string C = "<constraints><param name='c' value='0,{0},0,{0}'/></constraints>";
	static string Row(int r, string tag, string attrs, string inner = "")
	{
		return "<" + tag + " " + attrs + ">" + inner + string.Format(C, r) + "</" + tag + ">";
	}

	static HandyForm Build(string id)
	{
		string[] rows = {
			Row(0, "label", "id='lbl' text='Name' bold='1'"), Row(1, "link", "id='lnk' text='More'"),
			Row(2, "textarea", "id='ta' rows='3' cols='5'"), Row(3, "textfield", "id='sum' type='decimal-number' cols='5'"),
			Row(4, "textfield", "id='day' type='date'"), Row(5, "textfield", "id='pw' type='password'"),
			Row(6, "choice", "id='ch' cols='5'"), Row(7, "button", "id='ok' text='OK'"),
			Row(8, "checkbox", "id='cb' text='Yes'"), Row(9, "checkbox", "id='rb' text='One' group='g'"),
			"<separator>" + string.Format(C, 10) + "</separator>",
			Row(11, "table", "id='tbl'", "<column width='fill' id='A'/>"),
			Row(12, "list", "id='lst'", "<column id='A' name='A' width='50'/>"),
			Row(13, "img", "id='pic' src='images.logo.png'"), Row(14, "tree", "id='tr'"),
			Row(15, "buttonbox", "id='bb' text='Go' align='LEFT'"), Row(16, "updown", "id='ud' text='5'"),
			Row(17, "html", "id='htm' text='&lt;b&gt;Hi&lt;/b&gt; &amp;amp; bye'"),
			Row(18, "panel", "name='inner'", "<layout><param name='cols' value='fill'/><param name='rows' value='preferred'/></layout>" + Row(0, "label", "id='in' text='In'")),
		};
		// the tab panel comes before its siblings, which are read after its end
		string xml = "<form disposable='0' statusbar='1'><tab-panel><panel name='T' id='tab1'><layout><param name='cols' value='fill'/><param name='rows' value='preferred'/></layout>"
			+ Row(0, "label", "id='tl' text='Tab'") + "</panel></tab-panel>"
			+ "<menu><item id='mOpen' text='Open'/><menu text='More'><item id='mX' text='X'/></menu></menu>"
			+ "<menubar><button id='tb1' icon='missing.png'/></menubar>"
			+ "<panel name='main' scrollbar='1'><layout><param name='cols' value='fill'/><param name='rows' value='"
			+ string.Join(",", Array.ConvertAll(rows, r => "preferred")) + "'/></layout>" + string.Concat(rows) + "</panel></form>";
		HandyForm f = GuiBuilder.createContainer(new StringReader(xml));
		f.ID = id;
		return f;
	}

	/// <summary>Whether the control lies whole in each parent's client area up to the form's.</summary>
	static bool InClientArea(Control c)
	{
		Rectangle r = c.Bounds;
		for (Control p = c.Parent; p != null; r.Offset(p.Location), p = p.Parent)
			if (!p.ClientRectangle.Contains(r))
				return false;
		return true;
	}

	[Fact]
	public void ControlBelowTheFoldScrollsIntoTheClientArea()
	{
		Ui(() => {
			string[] rows = new string[30];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = Row(i, "button", "id='b" + i + "' text='B'");
			HandyForm f = GuiBuilder.createContainer(new StringReader("<form statusbar='1'><panel name='p' scrollbar='1'><layout><param name='cols' value='fill'/><param name='rows' value='"
				+ string.Join(",", Array.ConvertAll(rows, r => "preferred")) + "'/></layout>" + string.Concat(rows) + "</panel></form>"));
			Control last = f.getControl("b29"), panel = last.Parent.Parent;
			Assert.True(InClientArea(panel) && InClientArea(f.Controls[0]));   // the panel and the status bar
			Assert.False(InClientArea(last));
			VScrollBar bar = (VScrollBar)panel.Controls[0];
			bar.Value = bar.Maximum - bar.LargeChange + 1;
			Assert.True(InClientArea(last));
			f.Dispose();
		});
	}

	[Fact]
	public void FormFromXmlHasEveryControlLaidOut()
	{
		Ui(() => {
			HandyForm f = Build("all");
			Type[] kinds = { typeof(Label), typeof(HandyLink), typeof(TextBox), typeof(MaskTextBox), typeof(Garrevik.Handy.Gui.DateTimePicker),
				typeof(MaskTextBox), typeof(ComboBox), typeof(Button), typeof(CheckBox), typeof(RadioButton), typeof(MultiLineListBox),
				typeof(HandyListView), typeof(PictureBox), typeof(TreeView), typeof(HandyButtonBox), typeof(NumericUpDown),
				typeof(Garrevik.Handy.Windows.Forms.WebBrowser), typeof(Label), typeof(ToolBar) };
			string[] ids = { "lbl", "lnk", "ta", "sum", "day", "pw", "ch", "ok", "cb", "rb", "tbl", "lst", "PIC", "tr", "bb", "ud", "htm", "in", "tb1" };
			for (int i = 0; i < ids.Length; i++)
				Assert.IsType(kinds[i], f.getControl(ids[i]));
			Assert.Equal("Hi & bye", f.getControl("htm").Text);
			Assert.Equal('*', ((TextBox)f.getControl("pw")).PasswordChar);
			Assert.True(f.getControl("ok").Top > f.getControl("ch").Top && f.getControl("ch").Top > f.getControl("lbl").Top);
			Assert.Equal("X", f.getMenuItem("mX").Text);
			Assert.Equal("tab1", f.GetCurrentTabId());
			f.Dispose();
		});
	}

	[Fact]
	public void EventsReachHandlersAndFrameClosesForms()
	{
		Ui(() => {
			HandyForm a = Build("A"), b = Build("B");
			Recorder pressed = new Recorder(new string[] { "event-pressed" }), any = new Recorder(new string[] { "event-selected", "data-changed" });
			b.registerEventHandler(pressed);
			b.registerEventHandler(any);
			HandyFrame frame = HandyFrame.getInstance();
			frame.addForm(a);
			frame.addForm(b);
			frame.selectForm("A");
			frame.selectForm(b);
			Application.DoEvents();
			((Button)b.getControl("ok")).PerformClick();
			b.getControl("ta").Text = "x";
			HandyListView lst = (HandyListView)b.getControl("lst");
			lst.Items.Add("row");
			lst.Items[0].Selected = true;
			Application.DoEvents();
			Assert.Equal(new object[] { "ok" }, pressed.seen.ToArray());
			Assert.Equal(new object[] { "ta", "lst" }, any.seen.ToArray());
			HandyStatusBar bar = new HandyStatusBar();
			Keys hot = Keys.None;
			bar.KeyDown += (s, e) => hot = e.KeyCode;
			RegisterHKeys.RegisterRecordKey(new StatusBarMessageWindow(bar).Hwnd);
			Message enter = Message.Create(b.getControl("ta").Handle, 0x0100, (IntPtr)Keys.Enter, IntPtr.Zero);
			Assert.True(Application.FilterMessage(ref enter));
			Assert.Equal(Keys.Enter, hot);

			frame.selectForm("A");   // A, B, A: closing the top A shows B
			a.Close();
			Assert.Same(b, frame.getCurrentForm());
			Assert.True(b.Visible && !a.Visible);
			b.Close();
			Assert.Same(a, frame.getCurrentForm());
			Assert.True(a.Visible);
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 200;
			t.Tick += delegate { t.Stop(); a.Close(); };
			t.Start();
			frame.show();
			Assert.Null(frame.getCurrentForm());
		});
	}

	[Fact]
	public void LongWorkFormsCloseWhenWorkEndsOrIsCancelled()
	{
		Ui(() => {
			ProgressBarForm p = new ProgressBarForm("Wait", "Working");
			bool done = false;
			new Thread(() => { Thread.Sleep(500); done = true; p.AsyncClosed = true; }).Start();
			p.Run();
			Assert.True(done);

			bool cancelled = false;
			SplashScreen s = null;
			s = new SplashScreen(delegate { cancelled = true; });
			// with its picture missing, the screen is not the colour drawn as transparent (black)
			Bitmap buffer = (Bitmap)typeof(SplashScreen).GetField("backBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s);
			Assert.NotEqual(Color.FromArgb(100, 99, 98).ToArgb(), buffer.GetPixel(1, 1).ToArgb());
			Rectangle close = ((Rectangle[])typeof(SplashScreen).GetField("rects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s))[2];
			MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
			s.Shown += delegate { down.Invoke(s, new object[] { new MouseEventArgs(MouseButtons.Left, 1, close.X + 1, close.Y + 1, 0) }); };
			s.DisplayScreen();
			Assert.True(cancelled);
		});
	}

	[Fact]
	public void MaskedBoxRefusesWhatItsRuleRefuses()
	{
		Ui(() => {
			HandyForm f = Build("M");
			MaskTextBox sum = (MaskTextBox)f.getControl("sum");
			MethodInfo press = typeof(MaskTextBox).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (char c in "1a2")
				press.Invoke(sum, new object[] { new KeyPressEventArgs(c) });
			Assert.Equal("12.00", sum.Text);
			f.Dispose();
		});
	}

	[Fact]
	public void ControlsWorkWithNoHandlerOrValueAndAfterClearOrResize()
	{
		Ui(() => {
			HandyButtonBox bb = new HandyButtonBox();
			bb.AddItem("a");
			bb.Clear();
			bb.SelectItem("a");
			Assert.Null(bb.SelectedValue());
			bb.AddItem("b");
			((ContextMenu)typeof(HandyButtonBox).GetField("contextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bb)).MenuItems[0].PerformClick();
			Assert.Equal("b", bb.SelectedValue()["VALUE"]);
			HandyForm f = new HandyForm();
			f.Form_Closing(f, new System.ComponentModel.CancelEventArgs());
			Assert.False(f.Visible);
			MaskTextBox m = new MaskTextBox(null);
			bool enabledSeen = false;
			m.EnabledChanged += delegate { enabledSeen = true; };
			m.Enabled = false;
			Assert.True(enabledSeen);

			HandyListView lv = new HandyListView();
			lv.Columns.Add(new HandyListViewColumnHeader { ID = "I", Type = "IMAGE" });
			lv.Columns.Add(new HandyListViewColumnHeader { ID = "A" });
			lv.AddItem(new Hashtable { { "I", "none" }, { "A", "x" } });
			lv.RefreshList();
			Assert.Equal("x", lv.Items[0].Text);

			// no value for the image column; a fill column follows the list's width
			MultiLineListBox ml = new MultiLineListBox();
			MultiLineListBox.Column fill = new MultiLineListBox.Column(MultiLineListBox.Column.ColumnFormat.Fill) { ID = "A" };
			ml.AddColumn(new MultiLineListBox.Column(20) { ID = "I", Type = "IMAGE" });
			ml.AddColumn(fill);
			ml.AddItem(new Hashtable { { "A", "x" } });
			MethodInfo paint = typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic);
			using (Bitmap bmp = new Bitmap(300, 100))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				ml.Size = new Size(200, 100);
				paint.Invoke(ml, new object[] { new PaintEventArgs(g, ml.ClientRectangle) });
				int width = fill.Width;
				ml.Width = 300;
				paint.Invoke(ml, new object[] { new PaintEventArgs(g, ml.ClientRectangle) });
				Assert.Equal(width + 100, fill.Width);

				System.Threading.Tasks.Task<string> cut = System.Threading.Tasks.Task.Run(() => HandyLabel.GetInscribedStr(g, ml.Font, "abcdef", 1));
				Assert.True(cut.Wait(5000), "a text wider than the control is cut");
				Assert.Equal("...", cut.Result);
			}
		});
	}
}
