/*
 * Adapts a core GOST3410ECParams object to the AlgParamSpec type that the factory and key classes
 * dispatch on. The getters return the wrapped curve values, and Equals delegates to the wrapped
 * object.
 */
using System;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class GOST3410ECParamsWrapper : AlgParamSpec
	{
		virtual public GOST3410ECParams Params
		{
			get
			{
				return cryptoParams;
			}
			
		}
		private GOST3410ECParams cryptoParams;
		
		public GOST3410ECParamsWrapper(GOST3410ECParams cryptoParams)
		{
			this.cryptoParams = cryptoParams;
		}
		
		/// <summary>
		/// Builds the core parameters from the six raw byte arrays through
		/// GOST3410ECParams.GetParams, then wraps them.
		/// </summary>
		public GOST3410ECParamsWrapper(byte[] p, byte[] a, byte[] b, byte[] q, byte[] Px, byte[] Py):this(GOST3410ECParams.GetParams(p, a, b, q, Px, Py))
		{
		}
		
		public virtual byte[] GetP()
		{
			return cryptoParams.GetP();
		}
		
		public virtual byte[] GetA()
		{
			return cryptoParams.GetA();
		}
		
		public virtual byte[] GetB()
		{
			return cryptoParams.GetB();
		}
		
		public virtual byte[] GetQ()
		{
			return cryptoParams.GetQ();
		}
		
		public virtual byte[] GetPx()
		{
			return cryptoParams.GetPx();
		}
		
		public virtual byte[] GetPy()
		{
			return cryptoParams.GetPy();
		}
		
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			if (!(obj is GOST3410ECParamsWrapper))
			{
				return false;
			}
			
			return cryptoParams.Equals(((GOST3410ECParamsWrapper) obj).cryptoParams);
		}
		
		/// <summary>
		/// Always false for curve parameters; only GOST3410ParamsWrapper can recognise the legacy
		/// set.
		/// </summary>
		public bool isLegacy()
		{
			return false;
		}
	}
}
