/*
 * Wraps a core non-elliptic public key as a PublicKey. It exposes the value y and the parameters,
 * raw or wrapped as an AlgParamSpec.
 */
using System;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class GOST3410PublicKeyWrapper : PublicKey
	{
		private GOST3410PublicKey key;
		
		public GOST3410PublicKeyWrapper(GOST3410PublicKey key)
		{
			this.key = key;
		}
		
		public GOST3410PublicKeyWrapper(GOST3410Params gost3410Params, byte[] y)
		{
			// Passes y through unchanged; unlike the private-key wrapper, it reduces nothing
			// modulo q.
			key = new GOST3410PublicKey(gost3410Params, y);
		}
		
		public GOST3410PublicKey GetKey()
		{
			return key;
		}
		
		public byte[] GetY()
		{
			return key.GetY();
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
		/// The encoding is y alone, so the parameters must be supplied separately to rebuild the
		/// key.
		/// </summary>
		public byte[] GetEncoded()
		{
			return key.GetY();
		}
		
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			if (!(obj is GOST3410PublicKeyWrapper))
			{
				return false;
			}
			
			GOST3410PublicKeyWrapper other = (GOST3410PublicKeyWrapper) obj;
			
			GOST3410PublicKey otherKey = other.GetKey();
			GOST3410Params otherParams = otherKey.GetParams();
			GOST3410Params thisParams = key.GetParams();
			
			// Equal only when the parameters match and the y bytes match under Utils.equalsBlock.
			return otherParams.Equals(thisParams) && Utils.equalsBlock(otherKey.GetY(), key.GetY());
		}
	}
}
