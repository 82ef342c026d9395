/*
 * Lets the user enter a one-time password either from a token or from an SMS, chosen with two
 * radio buttons. The radio click handlers keep only the chosen field enabled and clear the other
 * one. getType and getPassword report "V" or "S" along with the text of the matching field. The
 * SMS button asks the base form to send the code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui.Comp
{
	public class OtpSmsAuthForm : ExtAuthForm
	{
	
		private Label label1;
		private Label label2;
		private TextBox otpPasswordField;
		private Label label3;
		private RadioButton otpRadioButton;
		private RadioButton smsRadioButton;
		private TextBox smsPasswordField;
		private Button smsButton;
		
		public OtpSmsAuthForm(string type, string sessionId) : base(type, sessionId)
		{
			
		}
		
		
		protected override void InitializeComponent() 
		{

			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.otpPasswordField = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.sessionIdField = new System.Windows.Forms.Label();
			this.otpRadioButton = new System.Windows.Forms.RadioButton();
			this.smsRadioButton = new System.Windows.Forms.RadioButton();
			this.smsPasswordField = new System.Windows.Forms.TextBox();
			this.smsButton = new System.Windows.Forms.Button();

			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 2);
			this.label1.Size = new System.Drawing.Size(236, 100);
			
			this.label1.Text = "Для входа в систему необходимо указать одноразовый пароль. Сгенерируйте пароль при помощи ОТР-токена или запросите по SMS, нажав кнопку \"Получить по SMS\". Убедитесь, что ID сессии в присланном SMS совпадает с указанным в данном окне.";
			//
			// label3
			//
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(3, 110);
			this.label3.Size = new System.Drawing.Size(64, 20);
			this.label3.Text = "ID сессии:";
			//
			// sessionIdField
			//
			this.sessionIdField.Location = new System.Drawing.Point(64, 110);
			this.sessionIdField.Text = this.sessionId;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(3, 136);
			this.label2.Size = new System.Drawing.Size(104, 20);
			this.label2.Text = "Введите пароль:";
			// 
			// otpPasswordField
			// 
			this.otpPasswordField.Location = new System.Drawing.Point(152, 168);
			this.otpPasswordField.Size = new System.Drawing.Size(75, 20);
			this.otpPasswordField.Text = "";
			this.otpPasswordField.PasswordChar = '*';
			//
			// otpRadioButton
			//
			this.otpRadioButton.Checked = true;
			this.otpRadioButton.Location = new System.Drawing.Point(16, 168);
			this.otpRadioButton.Size = new System.Drawing.Size(136, 20);
			this.otpRadioButton.Text = "с OTP-токена";
			this.otpRadioButton.Click += new System.EventHandler(this.otpRadioButton_Click);
			//
			// smsRadioButton
			//
			this.smsRadioButton.Location = new System.Drawing.Point(16, 200);
			this.smsRadioButton.Size = new System.Drawing.Size(136, 20);
			this.smsRadioButton.Text = "присланный по SMS";
			this.smsRadioButton.Click += new System.EventHandler(this.smsRadioButton_Click);
			//
			// smsPasswordField
			//
			this.smsPasswordField.Enabled = false;
			this.smsPasswordField.Location = new System.Drawing.Point(152, 200);
			this.smsPasswordField.Size = new System.Drawing.Size(75, 20);
			this.smsPasswordField.Text = "";
			this.smsPasswordField.PasswordChar = '*';
			//
			// smsButton
			//
			this.smsButton.Location = new System.Drawing.Point(8, 232);
			this.smsButton.Size = new System.Drawing.Size(224, 20);
			this.smsButton.Text = "Получить по SMS";
			this.smsButton.Click += new System.EventHandler(this.smsButton_Click);
			
			// 
			// OtpSmsAuthForm
			// 
			this.Controls.Add(this.smsButton);
			this.Controls.Add(this.smsRadioButton);
			this.Controls.Add(this.smsPasswordField);
			this.Controls.Add(this.otpRadioButton);
			this.Controls.Add(this.sessionIdField);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.otpPasswordField);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);

		}
		
		public override string getPassword()
		{
			if(this.otpRadioButton.Checked)
			{
				return otpPasswordField.Text;
			}
			else
			{
				return smsPasswordField.Text;
			}
		}
		
		public override string getType()
		{
			if(this.otpRadioButton.Checked)
			{
				return "V";
			}
			else
			{
				return "S";
			}
		}
		
		private void otpRadioButton_Click(object sender, System.EventArgs e)
		{
			if(this.otpRadioButton.Checked)
			{
				otpPasswordField.Enabled = true;
				this.smsPasswordField.Enabled = false;
				// Clearing the field that is switched off keeps a stale entry from lingering if
				// the user switches back.
				this.smsPasswordField.Text = "";
			}
		}
		
		private void smsRadioButton_Click(object sender, System.EventArgs e)
		{
			if(this.smsRadioButton.Checked)
			{
				smsPasswordField.Enabled = true;
				this.otpPasswordField.Enabled = false;
				this.otpPasswordField.Text = "";
			}
		}
		private void smsButton_Click(object sender, System.EventArgs e)
		{
			base.sendAuthSms();
		}
	}
}
