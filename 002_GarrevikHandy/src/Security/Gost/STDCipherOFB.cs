/*
 * Cipher behind the factory's OFB getter, backed by the core GOST28147CipherCTR engine.
 */
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDCipherOFB:Cipher
	{
		/// <summary>
		/// Declared protected internal, so subclasses can reach the engine directly.
		/// </summary>
		protected internal GOST28147CipherCTR engine;
		
		public STDCipherOFB(GOST28147CipherParams cipherParams):base()
		{
			engine = new GOST28147CipherCTR(cipherParams);
		}
		
		public virtual void init(byte[] key, byte[] sync)
		{
			engine.Init(new GOST28147SecretKey(key), sync);
		}
		
		/// <summary>
		/// The engine's Init takes no mode, so opmode is discarded and setup is the same whichever
		/// direction is requested.
		/// </summary>
		public override void  init(int opmode, byte[] key, byte[] sync)
		{
			init(key, sync);
		}
		
		public override void  crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{	
                engine.Crypt(src, srcOff, dst, dstOff, len);
		}
    }
}
