/*
 * Abstract provider of GOST primitives: ECB, OFB and CFB ciphers, a MAC, a digest, signature
 * engines and a random generator, all handed out by one process-wide current instance kept in a
 * static field. Callers install that instance with useInstance or usePreferredInstance, or let
 * getInstance create the standard one on first use, and then ask it for engines. Each
 * parameterless getter forwards to its abstract overload with GOST28147CipherParams.DEFAULT_1.
 */
using System;

namespace Garrevik.Handy.Security.Gost
{
	public abstract class CryptoFactory
	{
		public const System.String STANDARD = "std";
		
		public abstract System.String getName();

        public abstract Cipher getCipherECB(Garrevik.Security.Core.GOST28147CipherParams param);
        public Cipher getCipherECB()
        {
            return getCipherECB(Garrevik.Security.Core.GOST28147CipherParams.DEFAULT_1);
        }

        public abstract Cipher getCipherOFB(Garrevik.Security.Core.GOST28147CipherParams param);

        public Cipher getCipherOFB()
        {
            return getCipherOFB(Garrevik.Security.Core.GOST28147CipherParams.DEFAULT_1);
        }

        public abstract Cipher getCipherCFB(Garrevik.Security.Core.GOST28147CipherParams param);
		
        public Cipher getCipherCFB()
        {
            return getCipherCFB(Garrevik.Security.Core.GOST28147CipherParams.DEFAULT_1);

        }

        public abstract Mac getMacEngine(Garrevik.Security.Core.GOST28147CipherParams param);
        public Mac getMacEngine()
        {
            return getMacEngine(Garrevik.Security.Core.GOST28147CipherParams.DEFAULT_1);
        }
		
        public abstract Digest getDigestEngine(Garrevik.Security.Core.GOST28147CipherParams param);
        public Digest getDigestEngine()
        {
            return getDigestEngine(Garrevik.Security.Core.GOST28147CipherParams.DEFAULT_1);
        }
		
        protected abstract Sign getSignEngine();
        protected abstract Sign getECSignEngine();
		
        /// <summary>
        /// Picks the engine by the runtime type of the parameter wrapper: GOST3410ParamsWrapper
        /// gets the plain engine and GOST3410ECParamsWrapper gets the EC one. A null or any other
        /// type falls through to the SystemException.
        /// </summary>
        public virtual Sign getSignEngine(AlgParamSpec param)
        {
            if (param is GOST3410ParamsWrapper)
            {
                return getSignEngine();
            }
            if (param is GOST3410ECParamsWrapper)
            {
                return getECSignEngine();
            }
            throw new System.SystemException("unknown");
        }
		
        public abstract RndGen getRndGenerator();
        /// <summary>
        /// Shared by all static members, and replaced on every useInstance call.
        /// </summary>
        private static CryptoFactory instance = null;
        private System.String type;
		
		protected CryptoFactory()
		{
		}
		
		public static CryptoFactory getInstance()
		{
			if (null == instance)
			{
				useInstance(STANDARD);
			}
			return instance;
		}

		/// <summary>
		/// Compares systemType through ToUpper, so "RU" and "ru" take the same branch; a null
		/// systemType throws before any branch runs. The first call in each chain decides the
		/// result, and the fallbacks run only if that call throws. The return value is the type of
		/// whichever instance ends up installed.
		/// </summary>
		public static System.String usePreferredInstance(System.String systemType)
		{
			if ("ru".ToUpper().Equals(systemType.ToUpper()))
			{
				try
				{
                    useInstance("crc");
				}
				catch (System.Exception e1)
				{
					try
					{
						useInstance("b2k");
					}
					catch (System.Exception e2)
					{
						useInstance(STANDARD);
					}
				}
			}
			else if ("ua".ToUpper().Equals(systemType.ToUpper()))
			{
				try
				{
                    useInstance("bitis");
				}
				catch (System.Exception e)
				{
					useInstance(STANDARD);
				}
			}
			else
			{
				useInstance(STANDARD);
			}

            return instance.type;
		}
		
		/// <summary>
		/// The type argument is never read. Every call builds a new STDCryptoFactory, tags it
		/// STANDARD and makes it the shared instance. A constructor failure is rethrown as
		/// System.Exception with the original exception's text.
		/// </summary>
		public static void  useInstance(System.String type)
		{
			try
			{
				instance = new STDCryptoFactory();
				instance.type = STANDARD;
			}
			catch (System.Exception e)
			{
				throw new System.Exception("" + e);
			}
		}
		
		public System.String getType()
		{
			return type;
		}
	}
}
