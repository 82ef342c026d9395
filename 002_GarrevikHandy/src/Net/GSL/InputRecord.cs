using System;
using System.IO;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.GSL
{
	public class InputRecord : AbstractReadonlyStream
	{
		SocketInputStream stream;

		Cipher cipher;
		Mac    mac;

		MemoryStream ms = new MemoryStream();
		byte[] buf = new byte[Record.BUFFER_SIZE];		
    
		public InputRecord(SocketInputStream s)
		{
			stream = s;
			CryptoFactory cryptoFactory = CryptoFactory.getInstance();
			cipher = cryptoFactory.getCipherOFB();
			mac    = cryptoFactory.getMacEngine();
		}

		public void setInputStream(SocketInputStream stream)
		{
			this.stream = stream;
		}

		public bool isMessageAvailable()
		{
			return stream.Available() > 0;
		}

		public void setDecryptKey(byte[] key)
		{
			cipher.init(1, key, Handshaker.CIPHER_SYNC);
		}
		
		public void setHashKey(byte[] key)
		{
			mac.init(key); 					
		}
		
		public void readMessage()
		{
			int idx, val;
			try
			{
				idx = 0;
				val = 0;
				while (idx < Record.LENGTH_SIZE)
				{
					val = stream.Read(buf, idx, Record.LENGTH_SIZE - idx);
					if (val == 0)
					{
						if (idx == 0)
							return;

						throw new IOException("Unable to read message length.");
					}
					idx += val;
				}
			}
			catch (Exception ioe)
			{
				throw new GSLException("Try to receive data length: GSL host closed connection.",ioe);
			}
			
			int length = buf[0] & 0xFF;
			length = (length << 8) | (buf[1] & 0xFF);
			
			if (length < 0  ||  length > Record.BUFFER_SIZE-Record.MAC_SIZE-2) 
				throw new GSLException("Error in message length.");
			int idx2 = 2;
			int val2 = 0;
			
			int length2 = length + Record.MAC_SIZE;
			while (length2 > 0)
			{
				val2 = stream.Read(buf, idx2, length2);
				idx2 += val2;
				if (val2 == 0)
				{
					Close();
					throw new IOException("GSL host closed connection.");
				}
				length2 -= val2;
			}
			
			
			cipher.crypt(buf, 2, buf, 2, length);
			
			mac.update(buf, 0, 2+length);
			byte[] _mac = mac.doFinal();
			
			if (!Garrevik.Handy.Util.Utils.equalsBlock(_mac, 0, buf, 2 + length, Record.MAC_SIZE)) 
				throw new GSLException("Received data is altered.");
			
			ms = new MemoryStream(buf, 2, length, false, true);
		}
		
		public override void Close()
		{
			stream.Close();
		}
	
		public int Available()
		{
			return (int)ms.Length - (int)ms.Position;
		}
		
		public override int ReadByte()
		{
			return ms.ReadByte();
		}
		
		public override int Read(byte[] b, int off, int len)
		{
			return ms.Read(b, off, len);
		}
		
	}
}
