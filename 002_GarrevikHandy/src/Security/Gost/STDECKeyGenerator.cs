/*
 * Elliptic-curve key-pair generator. A SecurePRNG owned by the generator feeds the core
 * GOST3410ECKeyPairGenerator, and the wrappers for the last generated pair are built lazily and
 * cached. Seed with init, call generate, then read GetPrivate and GetPublic.
 */
using System;
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	internal class STDECKeyGenerator : KeyGen
	{
		private GOST3410ECKeyPairGenerator engine;
		private SecurePRNG prng;
		private PrivateKey privateKey = null;
		private PublicKey publicKey = null;
		
		public STDECKeyGenerator(GOST3410ECParams cryptoParams)
		{
			prng = new SecurePRNG();
			engine = new GOST3410ECKeyPairGenerator(cryptoParams, prng);
		}
		
		public override PrivateKey GetPrivate()
		{
			if (privateKey == null)
			{
				// Built on the first read after each generate and then reused, so repeated calls
				// return the same wrapper object.
				privateKey = new GOST3410ECPrivateKeyWrapper(engine.GetPrivate());
			}
			return privateKey;
		}
		
		public override PublicKey GetPublic()
		{
			if (publicKey == null)
			{
				publicKey = new GOST3410ECPublicKeyWrapper(engine.GetPublic());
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
			// Clearing the caches makes the next getter calls wrap the new pair instead of
			// returning the previous one.
			privateKey = null;
			publicKey = null;
		}
		
		public override PublicKey GetPublic(PrivateKey privateKey)
		{
			if (!(privateKey is GOST3410ECPrivateKeyWrapper))
			{
				// A null or a non-curve key throws here before any derivation starts.
				throw new System.ArgumentException("not GOST3410ECPrivateKeyWrapper: " + privateKey);
			}
			
			return GetPublic(((GOST3410ECPrivateKeyWrapper) privateKey).GetKey());
		}
		
		public virtual PublicKey GetPublic(GOST3410ECPrivateKey privateKey)
		{
			// Derives the public key from the private key alone, without touching this generator's
			// engine or its cached pair.
			return new GOST3410ECPublicKeyWrapper(GOST3410ECKeyPairGenerator.GetPublicByPrivate(privateKey));
		}
	}
}
