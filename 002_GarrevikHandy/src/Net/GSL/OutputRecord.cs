/*
 * Buffers outgoing plaintext into records in the format InputRecord reads. Data collects in buf
 * after the 2 length bytes. A record is sent whenever DATA_SIZE bytes accumulate or Flush is
 * called, and buf is then reset.
 */
using System;
using Garrevik.Handy.Security.Gost;

namespace Garrevik.Handy.Net.GSL
{
	public class OutputRecord : AbstractWriteonlyStream
	{
		SocketOutputStream stream;
		
		protected byte[] buf;
		protected int count ;
		protected int offset;

		Garrevik.Handy.Security.Gost.Cipher cipher;
		Garrevik.Handy.Security.Gost.Mac mac;

		public OutputRecord(SocketOutputStream stream)
		{
			buf = new byte[Record.BUFFER_SIZE];
			reset();
			
			CryptoFactory cryptoFactory = CryptoFactory.getInstance();

			cipher = cryptoFactory.getCipherOFB();
			mac    = cryptoFactory.getMacEngine();

			this.stream = stream;
		}
		
		public override void Write(byte[] b, int off, int len)
		{
			int remaining = len;
			int from = off;
			do
			{
				// Example: writing 40000 bytes to an empty buffer sends one full 32764-byte record
				// and keeps 7236 bytes for a later write or Flush.
				int chunk = Math.Min(Record.DATA_SIZE - count,remaining);

				Array.Copy(b,from,buf,offset,chunk);
				
				from += chunk;
				remaining -= chunk;

				offset += chunk;
				count += chunk;

				if (count == Record.DATA_SIZE)
					writeMessage();
			} 
			while (remaining > 0);
		}
		
		public void reset()
		{
			offset = Record.LENGTH_SIZE;
			count  = 0;
		}
		
		public override void Flush()
		{
			writeMessage();
		}
	
		
		public void setEncryptKey(byte[] key)
		{
			cipher.init(Cipher.ENCRYPT_MODE, key, Handshaker.CIPHER_SYNC); 					
		}
		
		
		public void setHashKey(byte[] key)
		{
			mac.init(key); 
		}
		
		private void writeMessage()
		{
			if (count > 0)
			{
				buf[0] = (byte)(count >> 8);
				buf[1] = (byte)(count);
				// The MAC covers the length bytes and the plaintext before encryption, which is
				// the order InputRecord verifies after decrypting; the MAC itself is written
				// unencrypted.
				mac.update(buf, 0, Record.LENGTH_SIZE+count);
				byte[] computedMac = mac.doFinal();
				cipher.crypt(buf, Record.LENGTH_SIZE, buf, Record.LENGTH_SIZE, count);
				 
				stream.Write(buf, 0, Record.LENGTH_SIZE+count);
				stream.Write(computedMac, 0, Record.MAC_SIZE);
				reset();
			}
		}
		public override void Close()
		{
			stream.Close();
		}
	}
}
