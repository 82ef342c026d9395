/*
 * Non-elliptic key-pair generator. A SecurePRNG owned by the generator feeds the core
 * GOST3410KeyPairGenerator, and the wrappers for the last generated pair are built lazily and
 * cached. Seed with init, call generate, then read GetPrivate and GetPublic.
 */
using System;
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDKeyGenerator : KeyGen
	{
		private GOST3410KeyPairGenerator engine;
		private SecurePRNG prng;
		private PrivateKey privateKey = null;
		private PublicKey publicKey = null;
		
		public STDKeyGenerator(GOST3410Params cryptoParams)
		{
			prng = new SecurePRNG();
			engine = new GOST3410KeyPairGenerator(cryptoParams, prng);
		}
		
		public override PrivateKey GetPrivate()
		{
			if (privateKey == null)
			{
				// Built on the first read after each generate and then reused, so repeated calls
				// return the same wrapper object.
				privateKey = new GOST3410PrivateKeyWrapper(engine.GetPrivate());
			}
			return privateKey;
		}
		
		public override PublicKey GetPublic()
		{
			if (publicKey == null)
			{
				publicKey = new GOST3410PublicKeyWrapper(engine.GetPublic());
			}
			return publicKey;
		}
		
		public override void init(byte[] seed)
		{
			prng.UpdateSeed(seed);
		}
		
		public override void  generate()
		{
			engine.Generate();
			// Clearing the caches makes the next getter calls wrap the new pair instead of the
			// previous one.
			privateKey = null;
			publicKey = null;
		}
		
		public override PublicKey GetPublic(PrivateKey privateKey)
		{
			if (!(privateKey is GOST3410PrivateKeyWrapper))
			{
				// A null or a curve key throws here before any derivation starts.
				throw new System.ArgumentException("not GOST3410PrivateKeyWrapper: " + privateKey);
			}
			
			return GetPublic(((GOST3410PrivateKeyWrapper) privateKey).GetKey());
		}
		
		public virtual PublicKey GetPublic(GOST3410PrivateKey privateKey)
		{
			// Derives the public key from the private key alone, without touching this generator's
			// engine or its cached pair.
			return new GOST3410PublicKeyWrapper(GOST3410KeyPairGenerator.GetPublicByPrivate(privateKey));
		}
	}
}
