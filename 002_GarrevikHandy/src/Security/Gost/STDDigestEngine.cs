/*
 * Adapts the core GOST3411Digest to the Digest base, forwarding init, update and doFinal.
 */
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal sealed class STDDigestEngine : Digest
	{
		private GOST3411Digest engine;
		
		public STDDigestEngine(GOST28147CipherParams param)
		{
			engine = new GOST3411Digest(param);
		}
		
		public override void init(byte[] sync)
		{
			engine.Init(sync);
		}
		
		public override void update(byte[] m, int offset, int len)
		{
			engine.Update(m, offset, len);
		}
		
		public override byte[] doFinal()
		{
			byte[] hash = engine.DoFinal();
			// Passes the hash to Utils.swapByteOrder as both source and destination over its full
			// length. The array returned is the same one the core engine produced, changed in
			// place.
			Utils.swapByteOrder(hash, 0, hash, 0, hash.Length, hash.Length);
			return hash;
		}
	}
}
