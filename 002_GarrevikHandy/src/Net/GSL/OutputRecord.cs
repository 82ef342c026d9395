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

		public OutputRecord(SocketOutputStream Os)
		{
			buf = new byte[Record.BUFFER_SIZE];
			reset();
			
			CryptoFactory cryptoFactory = CryptoFactory.getInstance();

			cipher = cryptoFactory.getCipherOFB();
			mac    = cryptoFactory.getMacEngine();

			this.stream = Os;
		}
		
		public override void Write(byte[] b, int off, int len)
		{
			int i = len;
			int j = off;
			do
			{
				int k = Math.Min(Record.BUFFER_SIZE-Record.MAC_SIZE-2 - count,i);

				Array.Copy(b,j,buf,offset,k);
				
				j += k;
				i -= k;

				offset += k;
				count += k;

				if (count == Record.BUFFER_SIZE-Record.MAC_SIZE-2)
					writeMessage();
			} 
			while (i > 0);
		}
		
		public void reset()
		{
			offset = 2;
			count  = 0;
		}
		
		public override void Flush()
		{
			writeMessage();
		}
	
		
		public void setEncryptKey(byte[] key)
		{
			cipher.init(0, key, Handshaker.CIPHER_SYNC); 					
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
				mac.update(buf, 0, 2+count);
				byte[] _mac = mac.doFinal();
				cipher.crypt(buf, 2, buf, 2, count);
				 
				stream.Write(buf, 0, 2+count);
				stream.Write(_mac, 0, Record.MAC_SIZE);
				reset();
			}
		}
		public override void Close()
		{
			stream.Close();
		}
	}
}
