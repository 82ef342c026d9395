/*
 * Signs and verifies with the core GOST3410ECSign engine and accepts only the curve key wrappers.
 */
using System;
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDECSignEngine : Sign
	{
		private GOST3410ECSign engine;
		public STDECSignEngine()
		{
			engine = new GOST3410ECSign();
		}
		
		public override void initSign(PrivateKey privateKey)
		{
			if (!(privateKey is GOST3410ECPrivateKeyWrapper))
			{
				// A wrong key type, including null, throws before the engine is touched.
				throw new System.ArgumentException("not GOST3410ECPrivateKeyWrapper: " + privateKey);
			}
			// Every initSign hands the engine a new SecurePRNG instead of reusing one.
			engine.InitSign(((GOST3410ECPrivateKeyWrapper) privateKey).GetKey(), new SecurePRNG());
		}
		
		public override byte[] sign(byte[] hash)
		{
			return engine.Sign(hash);
		}
		
		public override void initVerify(PublicKey publicKey)
		{
			if (!(publicKey is GOST3410ECPublicKeyWrapper))
			{
				// The message is just the key's string form, so a null key gives an empty message.
				throw new System.ArgumentException("" + publicKey);
			}
			engine.InitVerify(((GOST3410ECPublicKeyWrapper) publicKey).GetKey());
		}
		
		public override bool verify(byte[] hash, byte[] sign)
		{
			return engine.Verify(hash, sign);
		}
	}
}
