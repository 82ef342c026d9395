/*
 * Adapts the core GOST28147CipherCFB engine to the Cipher base. init wraps the raw key bytes in a
 * GOST28147SecretKey and passes opmode and sync through, and crypt forwards the buffer range
 * unchanged.
 */
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal sealed class STDCipherCFB : Cipher
	{
		private GOST28147CipherCFB engine;
		
		public STDCipherCFB(GOST28147CipherParams cipherParams)
		{
			engine = new GOST28147CipherCFB(cipherParams);
		}
		
		public override void init(int opmode, byte[] key, byte[] sync)
		{
			engine.Init(opmode, new GOST28147SecretKey(key), sync);
		}
		
		public override void  crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			engine.Crypt(src, srcOff, dst, dstOff, len);
		}
	}
}
