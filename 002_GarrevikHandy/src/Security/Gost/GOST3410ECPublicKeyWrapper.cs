/*
 * Wraps a core elliptic-curve public key as a PublicKey. It can be built from an existing key,
 * from one combined point value Qc, or from separate coordinates Qx and Qy. It exposes all three
 * forms along with the parameters.
 */
using System;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class GOST3410ECPublicKeyWrapper : PublicKey
	{
		private GOST3410ECPublicKey key;
		
		public GOST3410ECPublicKeyWrapper(GOST3410ECPublicKey key)
		{
			this.key = key;
		}
		
		public GOST3410ECPublicKeyWrapper(GOST3410ECParams ecParams, byte[] Qc)
		{
			key = new GOST3410ECPublicKey(ecParams, Qc);
		}
		
		public GOST3410ECPublicKeyWrapper(GOST3410ECParams ecParams, byte[] Qx, byte[] Qy)
		{
			key = new GOST3410ECPublicKey(ecParams, Qx, Qy);
		}
		
		public GOST3410ECPublicKey GetKey()
		{
			return key;
		}
		
		public byte[] GetQc()
		{
			return key.GetQc();
		}
		
		public byte[] GetQx()
		{
			return key.GetQx();
		}
		
		public byte[] GetQy()
		{
			return key.GetQy();
		}
		
		public AlgParamSpec GetAlgParams()
		{
			return new GOST3410ECParamsWrapper(key.GetParams());
		}
		
		public GOST3410ECParams GetParams()
		{
			return key.GetParams();
		}
		
		public byte[] GetEncoded()
		{
			// Encodes the point as Qx followed directly by Qy, with no length prefix or separator.
			// For 32-byte coordinates the result is 64 bytes: Qx in bytes 0 to 31 and Qy in bytes
			// 32 to 63. A reader must therefore know the coordinate length to split the encoding
			// again.
			byte[] qx = key.GetQx();
			byte[] qy = key.GetQy();
			byte[] buffer = new byte[qx.Length + qy.Length];
			System.Array.Copy(qx, 0, buffer, 0, qx.Length);
			System.Array.Copy(qy, 0, buffer, qx.Length, qy.Length);
			return buffer;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			if (!(obj is GOST3410ECPublicKeyWrapper))
			{
				return false;
			}
			
			GOST3410ECPublicKeyWrapper other = (GOST3410ECPublicKeyWrapper) obj;
			
			GOST3410ECPublicKey otherKey = other.GetKey();
			GOST3410ECParams otherParams = otherKey.GetParams();
			GOST3410ECParams thisParams = key.GetParams();
			
			// Compares the parameters and both coordinates; Qc is not consulted.
			return otherParams.Equals(thisParams) && Utils.equalsBlock(otherKey.GetQx(), key.GetQx()) && Utils.equalsBlock(otherKey.GetQy(), key.GetQy());
		}
	}
}
