/*
 * Stand-in for the dial-up (RAS) link, a device this platform does not have: no link is ever
 * open, so session stays 0 and HangUp has nothing to close.
 */
namespace Garrevik.Handy.Browser
{
	public class Ras
	{
		public static int session = 0;

		public static void HangUp()
		{
			session = 0;
		}
	}
}
