/*
 * Wraps a core non-elliptic private key as a PrivateKey. It exposes the value x, the parameters
 * (raw or wrapped as an AlgParamSpec) and value equality.
 */
using System;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class GOST3410PrivateKeyWrapper : PrivateKey
	{
		private GOST3410PrivateKey key;
		
		public GOST3410PrivateKeyWrapper(GOST3410PrivateKey key)
		{
			this.key = key;
		}
		
		public GOST3410PrivateKeyWrapper(GOST3410Params gost3410Params, byte[] x)
		{
			// Treats x as a positive-sign integer and reduces it modulo the parameters' q before
			// storing it. For example, with q = 7 an x of 10 is stored as 3, and an x of 7 is
			// stored as 0.
			BigInteger xBI = new BigInteger(1, x);
			BigInteger qBI = new BigInteger(1, gost3410Params.GetQ());
			key = new GOST3410PrivateKey(gost3410Params, xBI.mod(qBI).toByteArray());
		}
		
		public GOST3410PrivateKey GetKey()
		{
			return key;
		}
		
		public byte[] GetX()
		{
			return key.GetX();
		}
		
		public AlgParamSpec GetAlgParams()
		{
			return new GOST3410ParamsWrapper(key.GetParams());
		}
		
		public GOST3410Params GetParams()
		{
			return key.GetParams();
		}
		
		/// <summary>
		/// The encoding is x alone, with no parameters attached.
		/// </summary>
		public byte[] GetEncoded()
		{
			return key.GetX();
		}
		
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			if (!(obj is GOST3410PrivateKeyWrapper))
			{
				return false;
			}
			
			GOST3410PrivateKeyWrapper other = (GOST3410PrivateKeyWrapper) obj;
			
			GOST3410PrivateKey otherKey = other.GetKey();
			GOST3410Params otherParams = otherKey.GetParams();
			GOST3410Params thisParams = key.GetParams();
			
			// Equal only when the parameters match and the x bytes match under Utils.equalsBlock.
			return otherParams.Equals(thisParams) && Utils.equalsBlock(otherKey.GetX(), key.GetX());
		}
	}
}
