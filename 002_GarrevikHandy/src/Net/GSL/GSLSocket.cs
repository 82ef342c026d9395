/*
 * Wraps a TCP socket with a client handshake and record-layer encryption. Callers hold Is and Os,
 * whose inner streams start as the raw socket streams. Once startHandshake succeeds, those inner
 * streams are swapped to InputRecord and OutputRecord, so bytes written before the handshake pass
 * through unchanged. getInputStream and getOutputStream run the handshake first unless
 * setAutoHandshake(false) was called, while getSocketInputStream and getSocketOutputStream never
 * do.
 */
using System;
using System.Net.Sockets;
using System.IO;


namespace Garrevik.Handy.Net.GSL
{
	public class GSLSocket : Socket
	{
		private Handshaker handshaker;
		
		public  GSLInputStream 	Is;
		public  GSLOutputStream Os;

		private InputRecord     ir;
		private OutputRecord    or;

		private bool wasHandshake = false;
		private bool autoHandshake = true;

		public GSLSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, GSLContext ctx): 
			base(addressFamily, socketType, protocolType)
		{
			init(ctx);
		}
		
		private void init(GSLContext ctx)
		{
			if (ctx == null) 
				throw new ArgumentException("Socket context can't be null");
			
			Handshaker hs = new ClientHandshaker();
        
			Is = new GSLInputStream(); // push
			SocketInputStream sis = new SocketInputStream(this);
			Is.setInputStream(sis);
			ir = new InputRecord(sis); // pull

			Os = new GSLOutputStream(); // push
			SocketOutputStream sos = new SocketOutputStream(this);
			Os.setOutputStream(sos);
			or = new OutputRecord(sos); // pull
        
			handshaker = hs;
			handshaker.setSocket(this);
			handshaker.setSocketContext(ctx);
		}
		public Stream getSocketOutputStream() {
			return Os;
		}
		public Stream getSocketInputStream() {
			return Is;
		}

		public Stream getInputStream()
		{
			if (!wasHandshake && autoHandshake)
				startHandshake();
			return Is;
		}
		
		public Stream getOutputStream()
		{
			if (!wasHandshake && autoHandshake)
				startHandshake();
			return Os;
		}

		public void setAutoHandshake(bool b)
		{
			autoHandshake = b;
		}
		
		public void startHandshake()
		{
			if (wasHandshake)
				return;
			handshaker.handshake();
			
			// Set only after handshake() returns; if it throws, the flag stays false and a later
			// call runs the handshake again.
			wasHandshake = true;
			// The same hash key serves both directions.
			ir.setDecryptKey(handshaker.getDecryptKey());
			ir.setHashKey(handshaker.getHashKey());
			or.setEncryptKey(handshaker.getEncryptKey());
			or.setHashKey(handshaker.getHashKey());
			
			Is.setInputStream(ir);
			Os.setOutputStream(or);
		}
	}
}
