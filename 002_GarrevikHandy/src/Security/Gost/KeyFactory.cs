/*
 * Rebuilds private keys from their encoded bytes for either the plain or the elliptic-curve
 * scheme, choosing the wrapper class by the parameter type. All entry points are static.
 */
using System;
using IInitable = Garrevik.Security.Core.IInitable;
using IReset = Garrevik.Security.Core.IReset;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class KeyFactory
	{
		public KeyFactory()
		{
		}
		
		/// <summary>
		/// Dispatches on the runtime type of algParamSpec. A null or any other spec throws
		/// ArgumentException, with the spec's string form as the message. The casts make the
		/// compiler pick the typed overloads below instead of recursing into this one.
		/// </summary>
		public static PrivateKey createPrivateKey(AlgParamSpec algParamSpec, byte[] encoded)
		{
			if (algParamSpec is GOST3410ParamsWrapper)
			{
				return createPrivateKey((GOST3410ParamsWrapper) algParamSpec, encoded);
			}
			
			if (algParamSpec is GOST3410ECParamsWrapper)
			{
				return createPrivateKey((GOST3410ECParamsWrapper) algParamSpec, encoded);
			}
			
			throw new System.ArgumentException("" + algParamSpec);
		}
		
		public static PrivateKey createPrivateKey(GOST3410Params gost3410Params, byte[] encoded)
		{
			return new GOST3410PrivateKeyWrapper(gost3410Params, encoded);
		}
		
		public static PrivateKey createPrivateKey(GOST3410ParamsWrapper paramsWrapper, byte[] encoded)
		{
			return new GOST3410PrivateKeyWrapper(paramsWrapper.GetParams(), encoded);
		}
		
		public static PrivateKey createPrivateKey(GOST3410ECParams ecParams, byte[] encoded)
		{
			// The wrapper constructor reduces encoded modulo the curve's q, so a value at or above
			// q is not rejected but wrapped around.
			return new GOST3410ECPrivateKeyWrapper(ecParams, encoded);
		}
		
		public static PrivateKey createPrivateKey(GOST3410ECParamsWrapper paramsWrapper, byte[] encoded)
		{
			return new GOST3410ECPrivateKeyWrapper(paramsWrapper.Params, encoded);
		}
	}
}
