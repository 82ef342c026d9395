/*
 * Signs and verifies with the core GOST3410Sign engine and accepts only the non-elliptic key
 * wrappers.
 */
using System;
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDSignEngine : Sign
	{
		private GOST3410Sign engine;
		public STDSignEngine()
		{
			engine = new GOST3410Sign();
		}
		
		public override void initSign(PrivateKey privateKey)
		{
			if (!(privateKey is GOST3410PrivateKeyWrapper))
			{
				// A wrong key type, including null, throws before the engine is touched.
				throw new System.ArgumentException("not GOST3410PrivateKeyWrapper: " + privateKey);
			}
			// Every initSign hands the engine a new SecurePRNG instead of reusing one.
			engine.InitSign(((GOST3410PrivateKeyWrapper) privateKey).GetKey(), new SecurePRNG());
		}
		
		public override byte[] sign(byte[] hash)
		{
			return engine.Sign(hash);
		}
		
		public override void initVerify(PublicKey publicKey)
		{
			if (!(publicKey is GOST3410PublicKeyWrapper))
			{
				// The message is just the key's string form, so a null key gives an empty message.
				throw new System.ArgumentException("" + publicKey);
			}
			engine.InitVerify(((GOST3410PublicKeyWrapper) publicKey).GetKey());
		}
		
		public override bool verify(byte[] hash, byte[] sign)
		{
			return engine.Verify(hash, sign);
		}
	}
}
