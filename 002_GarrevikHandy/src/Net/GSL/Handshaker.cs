/*
 * Base for a four-step key-exchange handshake whose current step is kept in state, starting at
 * CLIENT_HELLO. A caller sets the socket, which also captures its raw input and output streams,
 * and the context, then calls handshake to run the subclass's doHandshake. Afterwards the getters
 * return the encryption, decryption and hash keys it filled in.
 */
using System.IO;

using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Security.RSA;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.GSL
{
	public abstract class Handshaker
	{
		
		public const int CLIENT_HELLO	= 1;
		public const int SERVER_HELLO	= 2;
		public const int KEYS_EXCHANGE	= 3;
		public const int FINISH			= 4;

		public static byte[] CIPHER_SYNC = new byte[8];

		protected GSLSocket socket;
		protected GSLContext context;

		protected Stream Is;
		protected Stream Os;

		protected byte[] sessionID;
		protected byte[] encKey;
		protected byte[] decKey;
		protected byte[] hashKey;

		protected int state;

		protected Handshaker()
		{
			this.state = CLIENT_HELLO;
		}



		public void setSocket(GSLSocket s)
		{
			this.socket = s;
			this.Is = socket.getSocketInputStream();
			this.Os = socket.getSocketOutputStream();
		}

		public void setSocketContext(GSLContext ctx)
		{
			this.context = ctx;
		}

		public void handshake()
		{
			doHandshake();
		}

		protected abstract void doHandshake();

		public byte[] getEncryptKey()
		{
			return encKey;
		}

		public byte[] getDecryptKey()
		{
			return decKey;
		}

		public byte[] getHashKey()
		{
			return hashKey;
		}
	}
}
