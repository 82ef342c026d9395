/*
 * Wraps a core elliptic-curve private key as a PrivateKey. It exposes the scalar d, the parameters
 * (raw or wrapped as an AlgParamSpec) and value equality.
 */
using System;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class GOST3410ECPrivateKeyWrapper : PrivateKey
	{
		private GOST3410ECPrivateKey key;
		
		public GOST3410ECPrivateKeyWrapper(GOST3410ECPrivateKey key)
		{
			this.key = key;
		}
		
		public GOST3410ECPrivateKeyWrapper(GOST3410ECParams ecParams, byte[] d)
		{
			// Treats d as a positive-sign integer and reduces it modulo the curve's q before
			// storing it. For example, with q = 11 a d of 14 is stored as 3, and a d equal to q is
			// stored as 0.
			BigInteger dBI = new BigInteger(1, d);
			BigInteger qBI = new BigInteger(1, ecParams.GetQ());
			key = new GOST3410ECPrivateKey(ecParams, dBI.mod(qBI).toByteArray());
		}
		
		public GOST3410ECPrivateKey GetKey()
		{
			return key;
		}
		
		public byte[] GetD()
		{
			return key.GetD();
		}
		
		public AlgParamSpec GetAlgParams()
		{
			return new GOST3410ECParamsWrapper(key.GetParams());
		}
		
		public GOST3410ECParams GetParams()
		{
			return key.GetParams();
		}
		
		/// <summary>
		/// The encoding is d alone, the same bytes that GetD returns, with no parameters attached.
		/// </summary>
		public byte[] GetEncoded()
		{
			return key.GetD();
		}
		
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			if (!(obj is GOST3410ECPrivateKeyWrapper))
			{
				return false;
			}
			
			GOST3410ECPrivateKeyWrapper other = (GOST3410ECPrivateKeyWrapper) obj;
			
			GOST3410ECPrivateKey otherKey = other.GetKey();
			GOST3410ECParams otherParams = otherKey.GetParams();
			GOST3410ECParams thisParams = key.GetParams();
			
			// Equal only when the parameters match and the d bytes match under Utils.equalsBlock.
			return otherParams.Equals(thisParams) && Utils.equalsBlock(otherKey.GetD(), key.GetD());
		}
	}
}
