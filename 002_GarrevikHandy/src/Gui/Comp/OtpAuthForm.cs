/*
 * Builds a dialog with instructions and one masked field for a token-generated one-time password.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui.Comp
{
	public class OtpAuthForm : ExtAuthForm
	{

		private Label label1;
		private Label label2;

		public OtpAuthForm(string type, string sessionId) : base(type, sessionId)
		{
			
		}
	
		protected override void InitializeComponent() 
		{
			
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.passwordField = new System.Windows.Forms.TextBox();

			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 2);
			this.label1.Size = new System.Drawing.Size(236, 60);
			
			this.label1.Text = "Для входа в систему необходимо указать одноразовый пароль. Сгенерируйте пароль при помощи ОТР-токена.";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(3, 65);
			this.label2.Size = new System.Drawing.Size(65, 20);
			this.label2.Text = "Пароль:";
			// 
			// passwordField
			// 
			this.passwordField.Location = new System.Drawing.Point(55, 63);
			this.passwordField.Size = new System.Drawing.Size(75, 20);
			this.passwordField.Text = "";
			this.passwordField.PasswordChar = '*';

			// 
			// OtpAuthForm
			// 
			this.Controls.Add(this.passwordField);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
		}


	}
}
