/*
 * A form that binds named controls and menu items to HandyEventHandler objects. AddId records each
 * control under a string id in both directions and attaches one of the form's shared handlers to
 * the events that matter for that control type. Each event becomes an (id, mask) pair that
 * processEvent passes to every registered handler whose eventsMask contains the mask and whose
 * sourceFilter lists the id or ANY. Closing hides the form and raises FormClosed instead of
 * destroying it, and Init sizes the tab control and registered panels around an optional status
 * bar.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.WindowsCE.Forms;
using Garrevik.Handy.Text;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Net;

namespace Garrevik.Handy.Gui
{	
	public class HandyForm : Form, IDispatcher
	{
		public event FormClose FormClosed;
		private TabControl tabControl = null;
		private InputPanel inputPanel;
		private string id ;
		private bool disposable = true;
		/// <summary>
		/// ids maps a control or menu item to its id, or to a ';'-joined list of ids for a toolbar;
		/// id2control maps each id back to its control or menu item.
		/// </summary>
		private Hashtable ids = new Hashtable();
		private Hashtable id2control = new Hashtable();
		private ArrayList panels = new ArrayList();
		private IList handlers = new ArrayList();    
		private HandyStatusBar statusBar = null;			
		private bool showStatusBar = false;
		
		/// <summary>
		/// One delegate of each kind is created in the constructor and reused for every control
		/// that AddId wires up.
		/// </summary>
		private EventHandler processClickEventHandler;
		private EventHandler processDataChangedEventHandler;
		private EventHandler processSelectedEventHandler;
		private KeyEventHandler processEnterEventHandler;

		public  HandyForm()
		{
			inputPanel = new InputPanel();
			inputPanel.EnabledChanged += new EventHandler(this.inputPanel_EnabledChanged);
			Closing += new CancelEventHandler(Form_Closing);
			Menu = new MainMenu();
			// as on the device, a form fills the screen under its title: 240x270 at the top left
			StartPosition = FormStartPosition.Manual;
			ClientSize = GuiBuilder.FitSize(new System.Drawing.Size(240, 270));
			//инициализация обработчиков событий
			processClickEventHandler = new EventHandler(processClick);
			processDataChangedEventHandler = new EventHandler(processDataChanged);
			processSelectedEventHandler = new EventHandler(processSelected);
			processEnterEventHandler = new KeyEventHandler(processEnterKeyPress);			
		}		
		/// <summary>
		/// Cancelling the close keeps the form alive so it can be shown again; listeners get the
		/// form's id.
		/// </summary>
		public void Form_Closing(Object sender, CancelEventArgs args)
		{
			Visible = false;			
			args.Cancel = true;
			if (FormClosed != null)
				FormClosed(id);
		}		
		private void inputPanel_EnabledChanged(object sender, EventArgs eArg)
		{			
		}		
		/// <summary>
		/// Meant to run after SetTabControl, AddPanel and ShowStatusBar, because it reads
		/// statusBar.Height whenever the status bar is on.
		/// </summary>
		public void Init()
		{			
			if(tabControl != null)
			{
				tabControl.Width = ClientSize.Width;
				if(showStatusBar)
				{					
					tabControl.Height = ClientSize.Height - statusBar.Height;
				}
				else 
				{					
					tabControl.Height = ClientSize.Height;								
				}
			}
			//установка размеров для панелей			
			foreach(Panel panel in panels)
			{								
				LayoutPanel(panel);
			}
		}
		/// <summary>
		/// Разложить панель, корректируя её размеры
		/// в соответствии с общими изменениями экрана
		/// </summary>
		/// <param name="panel">Панель, которую надо установить</param>
		private void LayoutPanel(Panel panel)
		{						
			// Every panel, nested ones included, is sized to the whole client area minus the
			// status bar, and panels implementing IContainer then lay out their own children.
			panel.Size = ClientSize;
			if(showStatusBar)
			{			
				panel.Height -= statusBar.Height;
			}			
			foreach(Control ctrl in panel.Controls)
			{				
				if(ctrl is Panel)
				{
					LayoutPanel((Panel)ctrl);
				}
			}
			if(panel is IContainer)
			{
				((IContainer)panel).doLayout();
			}
		}
		/// <summary>
		/// Menu items always report a click as EVENT_PRESSED.
		/// </summary>
		public void AddId(string id, Menu ctrl) 
		{						
			ids[ctrl] = id;
			id2control[id] = ctrl;
			((MenuItem)ctrl).Click += processClickEventHandler;			
		}			
		public void AddId(string id, Control ctrl)
		{
			//toolbar - несколько id
			if(ctrl is ToolBar)
			{
				// The click handler is attached only on the first id, so a toolbar registered as
				// "save" and then "open" fires once per click and stores "save;open".
				if(ids[ctrl] == null)
				{
					ids[ctrl] = id;					
					ToolBar toolbar = ctrl as ToolBar;
					toolbar.ButtonClick += new ToolBarButtonClickEventHandler(this.processToolbarClick);
				}
				else
				{
					ids[ctrl] = ids[ctrl] + ";" + id; //соедениение ids для одного и того же контрола
				}
				id2control[id] = ctrl;
			}
			else
			{
				// Controls of types not listed below are still findable by id but raise no events.
				ids[ctrl] = id;
				id2control[id] = ctrl;
				// ListBox selection changes raise EVENT_SELECTED, TextBox edits DATA_CHANGED and
				// Enter EVENT_PRESSED, and clicks or ComboBox selection changes EVENT_PRESSED.
				if((ctrl is ListBox)) 
				{
					((ListBox)ctrl).SelectedIndexChanged += processSelectedEventHandler;					
					return;
				}
				if(ctrl is TextBox)
				{
					((TextBox)ctrl).TextChanged += processDataChangedEventHandler;
					((TextBox)ctrl).KeyDown += processEnterEventHandler;
					return;
				}
				if ((ctrl is Button) || (ctrl is CheckBox) || (ctrl is RadioButton))
				{                                  
					ctrl.Click += processClickEventHandler;					
					return;
				}
				if(ctrl is HandyLink)
				{                                  
					ctrl.Click += processClickEventHandler;
					return;
				}
				if(ctrl is ComboBox) 
				{                                                                      
					((ComboBox)ctrl).SelectedIndexChanged += processClickEventHandler;                         
					return;
				}
				if(ctrl is HandyListView)
				{
					((HandyListView)ctrl).ItemActivate += processClickEventHandler;
					((HandyListView)ctrl).SelectedIndexChanged += processSelectedEventHandler;
					return;
				}
				if(ctrl is Garrevik.Handy.Gui.MultiLineListBox)
				{
					((MultiLineListBox)ctrl).ItemActivate += processClickEventHandler;
					((MultiLineListBox)ctrl).ItemSelect += processSelectedEventHandler;
					return;
				}
				// A button box choice counts as a selection, not a press.
				if(ctrl is HandyButtonBox)
				{
					((HandyButtonBox)ctrl).ItemActivate += processSelectedEventHandler;					
				}		
			}
		}		
		private void processDataChanged(object sender, EventArgs e)
		{						
			string id = (string)ids[sender];
			// Events from senders that were never registered are ignored.
			if(id == null)
			{
				return;
			}
			processEvent(id, HandyEventHandler.DATA_CHANGED);
		}
		private void processSelected(object sender, EventArgs e)
		{						
			string id = (string) ids[sender];
			if(id == null) return;			
			processEvent(id, HandyEventHandler.EVENT_SELECTED);
		}
		private void processClick(object sender, EventArgs e)
		{						
			string id = (string)ids[sender];			
			if(id == null) return;			
			processEvent(id, HandyEventHandler.EVENT_PRESSED);
		}

		//Событие нажатие кнопки толлбара
		private void processToolbarClick(object sender, ToolBarButtonClickEventArgs e)
		{																      
			HandyToolBarButton toolbarButton = (HandyToolBarButton)e.Button;
			string id = toolbarButton.ID;
			// The button's own ID is used, and the event is raised only if that ID was registered
			// for this same toolbar.
			if(id2control[id] == sender)
			{
				processEvent(id, HandyEventHandler.EVENT_PRESSED);                      
			}
		}
		
		/// <summary>
		/// Обарботает событие
		/// </summary>
		/// <param name="id"></param>
		/// <param name="mask"></param>
		private void processEvent(string id, int mask)
		{
			// Handlers are first filtered by event type, then by source id, and are called in
			// registration order.
			IList hs = findHandlersBySourceName(id, findHandlersByEventMask(mask));
			foreach(HandyEventHandler hh in hs)
			{
				hh.processEvent(id, this);
			}
		}		
		/// <summary>
		/// Обрботка события нажатия кнопки enter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void processEnterKeyPress(object sender, KeyEventArgs e)
		{			
			string id = (String)ids[sender];
			// Other keys are ignored.
			if(e.KeyCode == Keys.Enter)
			{
				processEvent(id, HandyEventHandler.EVENT_PRESSED);
			}
		}

		public void SetTabControl(TabControl control)
		{
			this.Controls.Add(control);
			tabControl = control;
		}

		public string GetCurrentTabId()
		{
			if(tabControl == null) return null;
			int idx = tabControl.SelectedIndex;
			// Assumes every tab page is a HandyTabPage.
			HandyTabPage selectedTab = (HandyTabPage)tabControl.TabPages[idx];
			return selectedTab.ID;
		}

		public void RemoveTab(string tabID)
		{			
			if(tabControl == null) return;
			TabControl.TabPageCollection col = tabControl.TabPages;
			for(int i = 0; i < col.Count; i++)
			{
				HandyTabPage tab = (HandyTabPage)col[i];
				// Only the first tab with a matching ID is removed; an unknown ID changes nothing.
				if(tab.ID == tabID)
				{
					tabControl.TabPages.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Enable and disable toolbar buttons by toolBarId
		/// </summary>
		/// <param name="id">toolbar id</param>
		/// <param name="enable">show or not buttons</param>
		public void EnableToolBarButton(string id, bool enable)
		{						
			// Ids that are unknown or not toolbars are ignored; otherwise every button of that
			// toolbar is shown or hidden together.
			if(!(getControl(id) is ToolBar)) 
			{
				return;
			}				
			ToolBar tb = (ToolBar)getControl(id);			
			for(int i = 0; i < tb.Buttons.Count; i++)
			{
				HandyToolBarButton tbb = (HandyToolBarButton)tb.Buttons[i];
				tbb.Visible = enable;
			}
		}

		public void AddPanel(Panel panel)
		{
			panels.Add(panel);
		}

		public Control getControl(string id)
		{
			return (Control)id2control[id];
		}
		public MenuItem getMenuItem(string id)
		{
			return (System.Windows.Forms.MenuItem)id2control[id];
		}

		public IList GetIdentifiedControls()
		{
			ArrayList al = new ArrayList();
			// Menu items are left out because they are not Controls.
			foreach(Object key in id2control.Keys)
			{
				Object control = id2control[key];
				if(control is Control)
				{
					al.Add(control);
				}
			}
			return al; 
		}

		public string ID 
		{
			set {id = value;}
			get {return id;}
		}

		public bool Disposable 
		{
			set {		
					disposable = value;
				}
			get 
			{
				return disposable;
			}
		}

		public void setValidators(Hashtable validators) 
		{
			IDictionaryEnumerator entries  = validators.GetEnumerator(); 
			while(entries.MoveNext()) 
			{                
				string id = (string)entries.Key;
				Validator val = (Validator)entries.Value; 
				Control ctrl = (Control)id2control[id];                
				// Validators for ids that are not MaskTextBox controls are skipped.
				if(ctrl is MaskTextBox)
				{
					((MaskTextBox)ctrl).SetValidator(val);                               
				}
			}
		}

		/// <summary>
		/// Находит все обработчики с переданным eventMask
		/// </summary>
		/// <param name="eventMask"></param>
		/// <returns></returns>
		private IList findHandlersByEventMask(int eventMask)
		{
			ArrayList ret = new ArrayList();
			foreach(HandyEventHandler hh in	handlers)
			{
				// A handler matches when it has all bits of the event: -1 matches everything, and
				// EVENT_PRESSED|EVENT_SELECTED (6) matches 2 and 4 but not DATA_CHANGED (8).
				if((eventMask & hh.eventsMask) == eventMask)
				{
					ret.Add(hh);
				}
			}
			return ret;
		}

		/// <summary>
		/// Находит все обработчики с переданным sourceName
		/// </summary>
		/// <param name="sourceName"></param>
		/// <param name="handlers"></param>
		/// <returns></returns>
		private IList findHandlersBySourceName(string sourceName, IList handlers)
		{
			ArrayList ret = new ArrayList();
			foreach(HandyEventHandler hh in handlers)
			{										
				foreach(string eventFilter in hh.sourceFilter)
				{
					// "ANY" matches every source, and the break adds a handler at most once even
					// if several filters match.
					if(eventFilter.Equals("ANY") || eventFilter.Equals(sourceName))
					{
						ret.Add(hh);					
						break;					
					}
				}				
			}
			return ret;
		}		

		public bool ShowStatusBar
		{
			get
			{
				return this.showStatusBar;
			}
			set
			{
				showStatusBar = value;				
				// The status bar is created once, on the first true; turning it off later keeps
				// it, but Init stops reserving its height.
				if(value && statusBar == null)
				{
					statusBar = new HandyStatusBar();
					statusBar.Size = GuiBuilder.FitSize(new System.Drawing.Size(240, 22));
					// At y 248 with height 22 it ends at 270, the bottom of the 240x270 client
					// area.
					statusBar.Location = GuiBuilder.FitPoint(new System.Drawing.Point(0,248));
					Controls.Add(statusBar);
					NetworkManager.getInstance().addListener(statusBar);
				}										
			}
		}
		
		public void registerEventHandler(HandyEventHandler eh)
		{
			this.handlers.Add(eh);                
		}
	}	
}
