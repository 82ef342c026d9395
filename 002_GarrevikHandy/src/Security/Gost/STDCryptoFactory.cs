/*
 * Standard CryptoFactory: every getter builds a fresh STD engine around a core library class and
 * passes the cipher parameters through. Callers therefore never share engine state between calls.
 */
using System;
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class STDCryptoFactory : CryptoFactory
	{
		public STDCryptoFactory()
		{
		}
		
		public override String getName()
		{
			return "STANDARD WITH 'GOST R 34.10-2001'";
		}
		
		public override Cipher getCipherECB(GOST28147CipherParams param)
		{
			return new STDCipherECB(param);
		}
		
		public override Cipher getCipherOFB(GOST28147CipherParams param)
		{
			return new STDCipherOFB(param);
		}
		
		public override Cipher getCipherCFB(GOST28147CipherParams param)
		{
			return new STDCipherCFB(param);
		}
		
		public override Mac getMacEngine(GOST28147CipherParams param)
		{
			return new STDMacEngine(param);
		}
		
		public override Digest getDigestEngine(GOST28147CipherParams param)
		{
			return new STDDigestEngine(param);
		}
		
		/// <summary>
		/// Reached through the base getSignEngine(AlgParamSpec), which picks this engine or the EC
		/// engine by parameter type.
		/// </summary>
		protected override Sign getSignEngine()
		{
			return new STDSignEngine();
		}
		
		protected override Sign getECSignEngine()
		{
			return new STDECSignEngine();
		}
		
		/// <summary>
		/// Each call returns a new generator with its own SecurePRNG.
		/// </summary>
		public override RndGen getRndGenerator()
		{
			return new STDRndGenerator();
		}
	}
}
