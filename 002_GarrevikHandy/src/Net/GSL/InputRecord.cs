/*
 * Reads and verifies incoming records from the socket stream. Each record is a 2-byte big-endian
 * length, that many encrypted data bytes, then a 4-byte MAC. readMessage decrypts the data in
 * place, checks the MAC over the length bytes plus the plaintext, and exposes the plaintext
 * through ms. Read and ReadByte only drain ms and return 0 or -1 once it is empty; a new record is
 * available only after another readMessage call.
 */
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
			cipher.init(Cipher.DECRYPT_MODE, key, Handshaker.CIPHER_SYNC);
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
					// Zero bytes before any length byte is treated as a normal end and returns
					// with ms unchanged; a partial length fails.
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
			// Example: bytes 0x01 0x2C give length 300; anything over DATA_SIZE is rejected.
			length = (length << 8) | (buf[1] & 0xFF);
			
			if (length < 0  ||  length > Record.DATA_SIZE) 
				throw new GSLException("Error in message length.");
			int offset = Record.LENGTH_SIZE;
			int count = 0;
			
			int remaining = length + Record.MAC_SIZE;
			while (remaining > 0)
			{
				count = stream.Read(buf, offset, remaining);
				offset += count;
				if (count == 0)
				{
					Close();
					throw new IOException("GSL host closed connection.");
				}
				remaining -= count;
			}
			
			
			cipher.crypt(buf, Record.LENGTH_SIZE, buf, Record.LENGTH_SIZE, length);
			
			mac.update(buf, 0, Record.LENGTH_SIZE+length);
			byte[] computedMac = mac.doFinal();
			
			if (!Garrevik.Handy.Util.Utils.equalsBlock(computedMac, 0, buf, Record.LENGTH_SIZE + length, Record.MAC_SIZE)) 
				throw new GSLException("Received data is altered.");
			
			// ms views buf without copying, so the current message must be drained before the next
			// readMessage overwrites buf.
			ms = new MemoryStream(buf, Record.LENGTH_SIZE, length, false, true);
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
