/*
 * Sends one request of a header-based protocol over a GSL socket and exposes the response. Callers
 * fill request through the setters and may write a body into the in-memory stream returned by
 * getOutputStream. The first call to getInputStream or to any response getter then connects,
 * writes the request header and body, parses the response header, and returns the stream
 * positioned after it. The connection is either direct or tunneled through a proxy with HTTP
 * CONNECT, optionally with Basic proxy authorization, and the constructor chooses which. input
 * caches the result, so the request is sent only once until disconnect or stopRequest clears it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Garrevik.Handy.Util;
using Garrevik.Handy.Net.GSL;

namespace Garrevik.Handy.Net.Protocol
{
	public class IBTPConnection
	{
		public const int IBTP_OK = 0;
		public const int IBTP_UNAUTHORIZED = 1;
		public const int IBTP_INVALID_CERT = 2;
		public const int IBTP_PASSWORD_EXPIRED = 3;
		public const int IBTP_APPLICATION_ERROR = 4;
		public const int IBTP_EXT_AUTHENTICATION_REQUIRED = 9;
		public const int IBTP_INTERNAL_ERROR = 255;
		public const int IBTP_PROXY_AUTH_REQUIRED = 407;

		public const int IBTP_CONNECTION_CANCELED = 1001;

		private static string pass2 = null;
		public static string getPass2()
		{
			return pass2;
		}

		public static void setPass2(string pass2)
		{
			IBTPConnection.pass2 = pass2;
		}

		private const int CONNECT_DIRECT = 0;
		private const int CONNECT_PROXY = 1;
		private const int CONNECT_PROXY_AUTH = 2;

		bool connected = false;
		GSLSocket netIO = null;

		public IBTPRequestHeader request = null;
		public IBTPResponseHeader response = null;

		string host;
		int port;

		string proxyHost;
		int proxyPort;
		string proxyUsername;
		char[] proxyPassword;
		int connectType;

		System.IO.Stream  output = null;
		MemoryStream  poster = null;
		System.IO.Stream input  = null;

		bool wasCanceled = false;

		public IBTPConnection(string host, int port)
			: this(host, port, null, -1, null, null) { }

		public IBTPConnection(string host, int port, string proxyHost, int proxyPort)
			: this(host, port, proxyHost, proxyPort, null, null) { }

		public IBTPConnection(string host, int port, string proxyHost, int proxyPort, string username, char[] password)
		{
			this.host = host;
			this.port = port;
			this.proxyHost = proxyHost;
			this.proxyPort = proxyPort;
			proxyUsername = username;
			proxyPassword = password;

			// A null proxyHost means a direct connection; a proxy without a username means an
			// unauthenticated CONNECT.
			if (proxyHost == null)
			{
				connectType = IBTPConnection.CONNECT_DIRECT;
			}
			else if (username == null)
			{
				connectType = IBTPConnection.CONNECT_PROXY;
			}
			else
			{
				connectType = IBTPConnection.CONNECT_PROXY_AUTH;
			}

			request = new IBTPRequestHeader();
			response = new IBTPResponseHeader();
		}

		public bool WasCanceled
		{
			get
			{
				return wasCanceled;
			}
			set
			{
				wasCanceled = value;
			}
		}
		public void setServiceName(string name)
		{
			request.setServiceName(name);
		}

		public void setRequestEncoding(string encoding)
		{
			request.setEncoding(encoding);
		}

		public void setRequestProperty(string key, string value)
		{
			request.set(key, value);
		}


		public static IPAddress GetIpAddress()
		{
			try
			{
				string hostName = Dns.GetHostName();
				IPHostEntry hostEntry = Dns.GetHostByName(hostName);
				return hostEntry.AddressList[0];
			}
			catch 
			{
				return null;
			}
		}

		public static string NoNetworkMessage = "Невозможно подключиться к серверу. Нет доступа к сети";
		public static bool hasIP()
		{
			IPAddress address=GetIpAddress();
			if (address == null)
				throw new Exception(NoNetworkMessage);
			string ip = GetIpAddress().ToString();
			return ip != IPAddress.Parse("127.0.0.1").ToString();
		}
		

		public void connect()
		{

			// The network check runs even when already connected: a loopback-only address fails
			// it, and having no address at all throws from hasIP.
			bool exists = hasIP();
			if (!exists)
			{
				throw new Exception(NoNetworkMessage);
			}
			if (connected)
				return;

			switch (connectType)
			{
				case IBTPConnection.CONNECT_DIRECT:
					netIO = openServer(host, port);
					break;
				case IBTPConnection.CONNECT_PROXY:
					netIO = openServer(host, port, proxyHost, proxyPort);
					break;
				case IBTPConnection.CONNECT_PROXY_AUTH:
					netIO = openServer(host, port, proxyHost, proxyPort, proxyUsername, proxyPassword);
					break;
				default:
					break;
			}

			// netIO stays null when the proxy refuses the tunnel, which leaves connected false.
			if (netIO != null)
				connected = true;

		}

		public void disconnect()
		{
			if (netIO != null)
			{
				try
				{
					netIO.Close();
				}
				catch (Exception e)
				{
					Logger.Error(e);
				}
			}

			// poster is kept, so a later getInputStream reconnects and resends the same body.
			input = null;
			output = null;
			connected = false;
		}

		public System.IO.Stream getInputStream()
		{

			if (input != null)
			{
				return input;
			}

			try
			{
				connect();

				// Null here means the proxy refused the tunnel; response then holds the proxy's
				// status code.
				if (netIO == null)
					return null;

				output = netIO.getOutputStream();
				input = netIO.getInputStream();

				writeRequest();
				parseResponse();
			}
			catch
			{
				// Any failure, from the network check to response parsing, closes the socket and
				// surfaces as one generic exception.
				disconnect();
				throw new Exception("Ошибка подключения к банковскому серверу");
			}
			return input;
		}

		public System.IO.Stream getOutputStream()
		{
			// The body can no longer be written once the response has been read.
			if (input != null)
			{
				throw new System.IO.IOException();
			}

			try
			{
				connect();
				if (netIO == null)
					return null;
				output = netIO.getOutputStream();
				if (poster == null)
					poster = new MemoryStream();

				// Bytes written here are only buffered; writeRequest sends them, with their
				// length, when getInputStream runs.
				return poster;
			}
			catch (Exception e)
			{
				disconnect();
				throw e;
			}

		}

		public int getResponseCode()
		{
			getInputStream();

			return response.getResponseCode();
		}

		public string getResponseMessage()
		{
			getInputStream();
			return response.getResponseMessage();
		}


		public string getContentType()
		{
			// The lookup ignores case because IBTPHeader uppercases keys.
			return getResponseProperty("content-type");
		}

		public string getResponseProperty(string name)
		{
			getInputStream();
			return response.get(name);
		}

		public System.Collections.ICollection getResponsePropertyNames()
		{
			getInputStream();
			return response.keys();
		}

		public string getRequestProperty(string key)
		{
			return request.get(key);
		}
		
		public void stopRequest()
		{
			// Closes the response stream before the socket, then marks the connection canceled.
			if (input != null)
				input.Close();
			disconnect();
			WasCanceled=true;
		}


		private void writeRequest()
		{
			// Without a body stream, the content length keeps the request header's default of -1.
			if (poster != null)
				request.setContentLength((int)poster.Length);

			request.writeTo(output);

			if (poster != null)
			{
				byte[] buf = poster.ToArray();
				output.Write(buf, 0, buf.Length);
				output.Flush();
			}
		}

		private void parseResponse()
		{
			response.parseFrom(input);
		}

		public IBTPResponseHeader getResponseHeader()
		{
			return response;
		}

		private GSLSocket openServer(string host, int port)
		{
			return doConnect(host, port);
		}

		private GSLSocket openServer(string host, int port, string proxyHost, int proxyPort)
		{
			return openServer(host, port, proxyHost, proxyPort, null);
		}

		private GSLSocket openServer(string host, int port, string proxyHost, int proxyPort, string username, char[] password)
		{
			HTTPHeader proxyHeader = new HTTPHeader();

			StringBuilder sb = new StringBuilder();

			// Produces 'username:password' from the stored characters, which are then encoded with
			// StreamWriter's default encoding.
			sb.Append(username).Append(':').Append(password);

			string credentials = sb.ToString();

			sb.Length = 0;

			MemoryStream credentialBytes = new MemoryStream();
			StreamWriter w = new StreamWriter(credentialBytes);

			w.Write(credentials);
			w.Flush();

			sb.Append("Basic ").Append(BASE64.encode(credentialBytes.ToArray()));

			proxyHeader.add("Proxy-authorization", sb.ToString());

			return openServer(host, port, proxyHost, proxyPort, proxyHeader);
		}

		private GSLSocket openServer(string host, int port, string proxyHost, int proxyPort, HTTPHeader header)
		{
			GSLContext ctx = GSLContext.getContext(host, port);
			// Registers the target's context under the proxy address, since socket creation looks
			// up a context by the address it dials.
			GSLContext.putContext(proxyHost, proxyPort, ctx);

			GSLSocket sock = doConnect(proxyHost, proxyPort);
			// Without auto-handshake, the CONNECT exchange travels over the raw socket streams.
			// startHandshake then switches those same streams to encrypted records inside the
			// tunnel.
			sock.setAutoHandshake(false);

			Stream os = sock.getOutputStream();

			StringBuilder sb = new StringBuilder(64);

			sb.Append("CONNECT ").Append(host).Append(":").Append(port).Append(" HTTP/1.0\r\n");

			byte[] connectLine = Utils.GetBytes(sb.ToString());
			os.Write(connectLine, 0, connectLine.Length);

			if (header != null)
				header.writeTo(os);
			else
			{ os.WriteByte((byte)13); os.WriteByte((byte)10); }

			os.Flush();

			HTTPHeader reply = new HTTPHeader();

			reply.parseFrom(sock.getInputStream());

			// The reply's first line has no field name, so it is entry 0. Example: 'HTTP/1.0 407
			// Proxy Authentication Required' yields code 407, which is stored in response before
			// the socket is closed and null is returned.
			string line = reply.getValue(0);

			int start = line.IndexOf(' ');

			while (line[start] == ' ') start++;
			int end = line.IndexOf(' ', start);
			if (end == -1)
				end = line.Length;

			string code = line.Substring(start, end - start);
			int responseCode = Convert.ToInt32(code);
			if (!(code.StartsWith("2")))
			{
				response.setResponseStatus(responseCode, "");
				sock.Close();
				return null;
			}
			sock.startHandshake();
			return sock;
		}

		private GSLSocket doConnect(string host, int port)
		{
			// Goes through the shared GSLSocketFactory, which needs a context registered for this
			// host and port.
			return GSLSocketFactory.getDefaultFactory().createSocket(host, port);
		}
	}
}
