/*
 * Immutable pair of a one-time password type and a password. toString renders them as an otpType=
 * line and a password= line, each ending in a newline; it is a separate method, not an override of
 * ToString.
 */
using System.Text;

namespace Garrevik.Handy.Gui.Comp
{
	public class ExtendedAuthentication
	{
		private string otpType;
		private string password;

		public ExtendedAuthentication(string otpType, string password)
		{
			this.otpType = otpType;
			this.password = password;
		}

		public string getPassword() 
		{
			return password;
		}
    
		public string getOtpType() 
		{
			return otpType;
		}
    
		public string toString() 
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("otpType=").Append(otpType).Append('\n');
			sb.Append("password=").Append(password).Append('\n');
			return sb.ToString();
		}
	}
}
