/*
 * Thin RndGen over one SecurePRNG created per instance. setSeed passes its bytes to UpdateSeed,
 * and nextBytes fills the caller's array in place.
 */
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDRndGenerator : RndGen
	{
		private SecurePRNG engine = null;
		
		public STDRndGenerator()
		{
			engine = new SecurePRNG();
		}
		
		public override void setSeed(byte[] seed)
		{
			engine.UpdateSeed(seed);
		}
		
		public override void  nextBytes(byte[] result)
		{
			engine.NextBytes(result);
		}
	}
}
