/*
 * Builds the SMS-code dialog with instructions, the session ID to compare against the SMS, and a
 * masked password field.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui.Comp
{
	public class SmsAuthForm : ExtAuthForm
	{

	
		private Label label1;
		private Label label2;
		private Label label3;
	
		public SmsAuthForm(string type, string sessionId) : base(type, sessionId)
		{
			
		}
		
		
		protected override void InitializeComponent() 
		{

			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.sessionIdField = new System.Windows.Forms.Label();
			this.passwordField = new System.Windows.Forms.TextBox();

			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 2);
			this.label1.Size = new System.Drawing.Size(236, 80);
			
			this.label1.Text = "Для входа в систему необходимо указать пароль, присланный Вам по SMS. Проверьте, что присланный по SMS ID сессии совпадает с указанным в данном окне.";
			
			//
			// label3
			//
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(3, 83);
			this.label3.Size = new System.Drawing.Size(64, 20);
			this.label3.Text = "ID сессии:";
			//			
			//sessionIdField
			//
			this.sessionIdField.Location = new System.Drawing.Point(64, 83);
			this.sessionIdField.Size = new System.Drawing.Size(56, 20);
			this.sessionIdField.Text = this.sessionId;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(3, 106);
			this.label2.Size = new System.Drawing.Size(56, 20);
			this.label2.Text = "Пароль:";
			// 
			// passwordField
			// 
			this.passwordField.Location = new System.Drawing.Point(56, 106);
			this.passwordField.Size = new System.Drawing.Size(64, 20);
			this.passwordField.Text = "";
			this.passwordField.PasswordChar = '*';


			// 
			// SmsAuthForm
			// 
			this.Controls.Add(this.sessionIdField);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.passwordField);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
		}
	}
}
