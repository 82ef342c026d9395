using System;
using System.Windows.Forms;
using Garrevik.Handy.Gui;


namespace Garrevik.Handy.Gui.Comp
{
	/// <summary>
	/// Класс вызывает нужную форму для ввода расширенной аутентификации
	/// в зависимости от полученного ответа от сервера
	/// и возвращает результат.
	/// </summary>

	public class ExtendedAuthenticator
	{
	
		private ExtAuthForm dialog;
				
		public ExtendedAuthenticator(string otpType, string sessionId)
		{
			if("V".Equals(otpType))
			{
				dialog = new OtpAuthForm(otpType, sessionId);
			}
			else if("S".Equals(otpType))
			{
				dialog = new SmsAuthForm(otpType, sessionId);
			}
			else if("VS".Equals(otpType))
			{
				dialog = new OtpSmsAuthForm(otpType, sessionId);				
			}
			
		}//ExtendedAuthenticator

		public ExtendedAuthentication getExtendedAuthentication()
		{
			DialogResult res = dialog.ShowDialog();
			if(res == DialogResult.OK)
			{
				string type = dialog.getType();
				string password = dialog.getPassword();
				ExtendedAuthentication extendedAuthentication = new ExtendedAuthentication(type, password);
				dialog.Dispose();
				return extendedAuthentication;
			}
			else
			{
				dialog.Dispose();
				return null;
			}
		}//getExtendedAuthentication
	}
}
