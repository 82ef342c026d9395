/*
 * Adapts the core GOST28147CipherECB engine to the Cipher base, wrapping the raw key bytes in a
 * GOST28147SecretKey.
 */
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal sealed class STDCipherECB : Cipher
	{
		private GOST28147CipherECB engine;
		
		public STDCipherECB(GOST28147CipherParams cipherParams):base()
		{
			engine = new GOST28147CipherECB(cipherParams);
		}

        public void init(int opmode, byte[] key)
		{
			engine.Init(opmode, new GOST28147SecretKey(key));
		}
		
		/// <summary>
		/// ECB takes no sync value, so this form drops sync; any value, including null, is accepted
		/// because it is never read.
		/// </summary>
		public override void init(int opmode, byte[] key, byte[] sync)
		{
			init(opmode, key);
		}
		
		public override void  crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			engine.Crypt(src, srcOff, dst, dstOff, len);
		}
    }
}
