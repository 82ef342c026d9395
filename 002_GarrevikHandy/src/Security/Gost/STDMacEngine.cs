/*
 * Adapts the core GOST28147CipherMAC to the Mac base. init wraps the raw key bytes in a
 * GOST28147SecretKey, update forwards the range, and doFinal returns the engine's result
 * unchanged.
 */
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDMacEngine : Mac
	{
		private GOST28147CipherMAC engine;
		
		public STDMacEngine(GOST28147CipherParams cipherParams)
		{
			engine = new GOST28147CipherMAC(cipherParams);
		}
		
		public override void init(byte[] key)
		{
			engine.Init(new GOST28147SecretKey(key));
		}
		
		public override void  update(byte[] msg, int off, int len)
		{
			engine.Update(msg, off, len);
		}
		
		public override byte[] doFinal()
		{
			return engine.DoFinal();
		}
	}
}
