/*
 * Request header whose extension lines are the service name and the content length, written after
 * the encoding line and read back in the same order.
 */
using System;
using System.IO;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.Protocol
{
	public class IBTPRequestHeader : IBTPHeader
	{
		private string serviceName = null;
		private int contentLength = -1;
		public IBTPRequestHeader():base(){}

		public void setContentLength(int len)
		{
			contentLength = len;
		}

		public int getContentLength()
		{
			return contentLength;
		}

		public void setServiceName(string sn)
		{
			this.serviceName = sn;
		}

		public string getServiceName()
		{
			return this.serviceName;
		}

		protected override void writeExtensions(Stream os)
		{
			// Thrown after the encoding line has already been written to os.
			if (serviceName == null) {
				throw new IOException("service name is null");
			}
			byte[] bytes = Utils.GetBytes(serviceName);
			os.Write(bytes, 0, bytes.Length);
			
			os.WriteByte((byte)'\n');

			// -1 is sent when no body length was set.
			bytes = Utils.GetBytes(contentLength.ToString());
			os.Write(bytes, 0, bytes.Length);

			os.WriteByte((byte)'\n');
		}

		protected override void parseExtensions(Stream Is)
		{
			byte[] line = readLine(Is);
			System.Text.Encoding cdc = System.Text.Encoding.GetEncoding(getEncoding());
			serviceName = cdc.GetString(line, 0, line.Length);
			
			line = readLine(Is);
			// A non-numeric length line makes Convert.ToInt32 throw.
			contentLength = Convert.ToInt32(cdc.GetString(line, 0, line.Length));
		}
	}
}
