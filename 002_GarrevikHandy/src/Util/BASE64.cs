/*
 * Base64 text of a byte array (the proxy's Basic authorization).
 */
using System;

namespace Garrevik.Handy.Util
{
	public class BASE64
	{
		public static string encode(byte[] data)
		{
			return Convert.ToBase64String(data);
		}
	}
}
