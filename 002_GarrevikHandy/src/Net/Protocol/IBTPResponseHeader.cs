/*
 * Response header whose extension lines are the numeric response code and the message, following
 * the encoding line; the code is -1 until set or parsed.
 */
using System;
using System.IO;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.Protocol
{
	public class IBTPResponseHeader : IBTPHeader
	{
		private int responseCode = -1;

		private string responseMessage = "";

		public IBTPResponseHeader() : base() { }

		public int getResponseCode()
		{
			return responseCode;
		}

		public string getResponseMessage()
		{
			return this.responseMessage;
		}

		public void setResponseStatus(int code, string message)
		{
			this.responseCode = code;
			// A null message is stored as empty, so getResponseMessage never returns null.
			if (message == null)
			{
				this.responseMessage = "";
				return;
			}
			this.responseMessage = message;
		}

		protected override void writeExtensions(Stream os)
		{
			byte[] bytes = Utils.GetBytes(responseCode.ToString());
			os.Write(bytes, 0, bytes.Length);

			os.WriteByte((byte)'\n');

			bytes = Utils.GetBytes(responseMessage);
			os.Write(bytes, 0, bytes.Length);

			os.WriteByte((byte)'\n');
		}

		protected override void parseExtensions(Stream Is)
		{
			byte[] line = readLine(Is);
			// Both lines are decoded with the encoding read just before them.
			string st = System.Text.Encoding.GetEncoding(getEncoding()).GetString(line, 0, line.Length);
			// A non-numeric code line makes Convert.ToInt32 throw.
			responseCode = Convert.ToInt32(st);
			line = readLine(Is);
			responseMessage = System.Text.Encoding.GetEncoding(getEncoding()).GetString(line, 0, line.Length);
		}
	}
}
