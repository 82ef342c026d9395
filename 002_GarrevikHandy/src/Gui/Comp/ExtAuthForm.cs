/*
 * Base dialog for entering a one-time password. It builds a two-item menu, confirms with the first
 * item and cancels with the second. While the password box is empty it refuses to close unless
 * cancel was chosen. Subclasses lay out the controls in InitializeComponent and can call
 * sendAuthSms to have the server text the password.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Microsoft.WindowsCE.Forms;
using Garrevik.Handy.Service;

namespace Garrevik.Handy.Gui.Comp
{
	public abstract class ExtAuthForm : Form
	{
		protected string sessionId;
		protected string type;

		// controlls
		protected TextBox passwordField;
		protected Label sessionIdField;

		// menu item
	    private MenuItem okMenuItem;   
		private MenuItem cancelMenuItem;
		private MainMenu mainMenu;

		private InputPanel inputPanel;

		/// <summary>
		/// Set only by the cancel item, so the Closing check lets the form go without a password.
		/// </summary>
		private bool canClose = false;

		//implement method to initialize compoents on form
		protected abstract void InitializeComponent();
    
		/// <summary>
		/// type and sessionId are stored before InitializeComponent runs, so the subclass can use
		/// them while building its controls.
		/// </summary>
		public ExtAuthForm(string type,string sessionId)
		{
			this.type=type;
			this.sessionId=sessionId;
			
			// init menu
			mainMenu = new MainMenu();
	        okMenuItem = new MenuItem();
 	        cancelMenuItem = new MenuItem();

			//adding menu
	        mainMenu.MenuItems.Add(okMenuItem);
			mainMenu.MenuItems.Add(cancelMenuItem);
			okMenuItem.Text = "Войти";
			cancelMenuItem.Text = "Отмена";
			this.Menu = mainMenu;

			// form properties
			this.MinimizeBox = false;
			this.Text="Расширенная аутентификация";

			//Создаем экранную клавиатуру
			inputPanel = new InputPanel();		
			
			//обработчики событий
			okMenuItem.Click += new EventHandler(okMenuItem_Click);
			cancelMenuItem.Click += new EventHandler(cancelMenuItem_Click);
			this.Closing +=new System.ComponentModel.CancelEventHandler(ExtAuthForm_Closing);

			InitializeComponent();
		}
		
		/// <summary>
		/// Reads passwordField, which InitializeComponent must create; until then this throws
		/// NullReferenceException.
		/// </summary>
		public virtual string getPassword()
		{
			return passwordField.Text;
		}

		public virtual string getType() 
		{
			return type;
		}
		
		/// <summary>
		/// Sends SEND_EXT_AUTH_SMS with the session id under ESID. Any response code other than "0"
		/// only shows an error box, and nothing is thrown.
		/// </summary>
		protected void sendAuthSms()
		{
			Hashtable map = new Hashtable();
			map["ESID"]=sessionId;
			Request request=new Request("SEND_EXT_AUTH_SMS",map,null);
			Response response = ExtAuthIBTPClient.getInstance(IBTPClient.getInstance()).doRequest(request);	
			
			if (response.getResponseCode()!="0")
				MessageBox.Show("Ошибка при отправке SMS-сообщения","Ошибка");
		}
		
		/// <summary>
		/// Passes after cancel or when the password is non-empty; an empty password shows a message
		/// and blocks.
		/// </summary>
		private bool canCloseForm()
		{
			if (canClose) return true;
			
			string password=getPassword();
			if (password.Length==0)
			{
				MessageBox.Show("Введите одноразовый пароль для входа в систему","Ошибка",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
				return false;
			}
			else
			{
				return true;
			}
		}

		private void okMenuItem_Click(object sender, EventArgs e)
		{
			if (canCloseForm()) 
			{
				this.DialogResult=DialogResult.OK;
				this.Close();
			}

		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{

			canClose = true;
			this.DialogResult=DialogResult.Cancel;
			this.Close();

		}

		/// <summary>
		/// Every close, including the one started by the OK item, goes through this check. Only the
		/// cancel path skips it, by setting canClose first.
		/// </summary>
		private void ExtAuthForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!(canCloseForm()))
			{
				e.Cancel=true;
			}
		}
	}
}
