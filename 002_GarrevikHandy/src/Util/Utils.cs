/*
 * Helpers the library shares: byte block comparison and byte order, hex, text to bytes
 * (Windows-1251, the client's code page), algorithm parameters in XML, IP addresses as hex,
 * registry values.
 */
using System;
using System.Collections;
using System.Text;
using Garrevik.Handy.Util.Xml;
using Microsoft.Win32;

namespace Garrevik.Handy.Util
{
	public static class Utils
	{
		public static bool equalsBlock(byte[] a, byte[] b)
		{
			if (a == b)
				return true;
			return a != null && b != null && a.Length == b.Length && equalsBlock(a, 0, b, 0, a.Length);
		}

		public static bool equalsBlock(byte[] a, int aOff, byte[] b, int bOff, int len)
		{
			for (int i = 0; i < len; i++)
				if (a[aOff + i] != b[bOff + i])
					return false;
			return true;
		}

		public static bool Equals(byte[] a, byte[] b)
		{
			return equalsBlock(a, b);
		}

		/// <summary>Reverses the byte order of each n-byte group of src's len bytes into dst (src may be dst).</summary>
		public static void swapByteOrder(byte[] src, int srcOff, byte[] dst, int dstOff, int len, int n)
		{
			byte[] tmp = new byte[len];
			Array.Copy(src, srcOff, tmp, 0, len);
			for (int g = 0; g < len; g += n)
				for (int i = 0; i < n && g + i < len; i++)
					dst[dstOff + g + i] = tmp[g + n - 1 - i];
		}

		public static byte[] charsToBytes(char[] chars)
		{
			return chars == null ? new byte[0] : Encoding.GetEncoding(1251).GetBytes(chars);
		}

		public static byte[] GetBytes(string s)
		{
			return Encoding.GetEncoding(1251).GetBytes(s);
		}

		public static string bytesToHex(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		public static byte[] hexToBytes(string hex)
		{
			byte[] result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++)
				result[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return result;
		}

		/// <summary>The name and value of each &lt;param&gt; child that CreateParam made.</summary>
		public static Hashtable CollectParams(XMLElement xml)
		{
			Hashtable result = new Hashtable();
			foreach (XMLElement param in xml.getNodes("param"))
				result[param.getStringAttribute("name")] = param.getStringAttribute("value");
			return result;
		}

		public static XMLElement CreateParam(string name, string value)
		{
			XMLElement param = new XMLElement(true);
			param.setName("param");
			param.setAttribute("name", name);
			param.setAttribute("value", value);
			return param;
		}

		/// <summary>"192.168.0.1" gives "C0A80001".</summary>
		public static string ConvertIpAddressToHex(string ip)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string part in ip.Split('.'))
				sb.Append(byte.Parse(part).ToString("X2"));
			return sb.ToString();
		}

		/// <summary>The value named name under the key keyName ("HKEY_CURRENT_USER\\Software\\..."), or null.</summary>
		public static string getRegistryValue(string keyName, string name)
		{
			object value = Registry.GetValue(keyName, name, null);
			return value == null ? null : value.ToString();
		}
	}
}
