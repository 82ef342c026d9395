/*
 * Creates connected GSL sockets through a shared singleton. A GSLContext must already be
 * registered for the host and port, otherwise createSocket throws before any network activity.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Garrevik.Handy.Net.GSL
{
	public class GSLSocketFactory : SocketFactory
	{
		private static GSLSocketFactory theFactory = new GSLSocketFactory();
		
		public GSLSocketFactory(): base()
		{ }

		public override GSLSocket createSocket(string host, int port)
		{
			GSLContext ctx = createSocketContext(host, port);
			
			IPEndPoint ipEndpoint;
			try
			{
				// host is tried as an IP literal first; if parsing fails, DNS is queried and the
				// first returned address is used.
				ipEndpoint = new IPEndPoint(IPAddress.Parse(host), port);
			}
			catch
			{
				IPHostEntry hostEnt = Dns.GetHostByName(host);
				ipEndpoint = new IPEndPoint(hostEnt.AddressList[0], port);
			}
			GSLSocket socket = new GSLSocket(ipEndpoint.AddressFamily, 
				SocketType.Stream, ProtocolType.Tcp, ctx);
			// Only the TCP connection is made here; the handshake waits for the first stream
			// request.
			socket.Connect(ipEndpoint);
			return socket;
		}
		
		public static SocketFactory getDefaultFactory()
		{
			return theFactory;
		}

		/// <returns>
		/// возвращает контекст сокета не <c>null</c>
		/// </returns>
		private GSLContext createSocketContext(string host, int port)
		{
			GSLContext ctx = Garrevik.Handy.Net.GSL.GSLContext.getContext(host, port);
			if (ctx == null) 
				throw new Exception("No context for " + host + ":" + port);
			return ctx;
		}

	}
}
