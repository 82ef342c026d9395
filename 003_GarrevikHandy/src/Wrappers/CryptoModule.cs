/*
 * The script module "crypto": key stores, key selection, signing and key generation, over the
 * library's CryptoHelper engine and KeyStore. Scripts have no catch, so opening a key store and
 * selecting a key give nil, or the message of what went wrong (a wrong password, say).
 */
using System;
using System.Collections;
using System.IO;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Wrappers
{
	public class CryptoModule : Module
	{
		public CryptoModule() : base("crypto")
		{
			addValue("load-keystore@2", new CryptoAccessor(CryptoAccessor.LOAD_KEYSTORE));
			addValue("get-key-aliases@0", new CryptoAccessor(CryptoAccessor.GET_KEY_ALIASES));
			addValue("select-key@2", new CryptoAccessor(CryptoAccessor.SELECT_KEY));
			addValue("sign@1", new CryptoAccessor(CryptoAccessor.SIGN));
			addValue("generate-key@5", new CryptoAccessor(CryptoAccessor.GENERATE_KEY));
		}
	}

	public class CryptoAccessor : Accessor
	{
		public const int LOAD_KEYSTORE = 1;
		public const int GET_KEY_ALIASES = 2;
		public const int SELECT_KEY = 3;
		public const int SIGN = 4;
		public const int GENERATE_KEY = 5;

		public const string GOST94 = "GOST R 34.10-94";
		public const string GOST2001 = "GOST R 34.10-2001";

		/// <summary>The GOST R 34.10-2001 parameter set of RFC 4357 (CryptoPro-A): p, a, b, q, x, y.</summary>
		private static readonly string[] CRYPTO_PRO_A = {
			"FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97",
			"FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94",
			"00000000000000000000000000000000000000000000000000000000000000A6",
			"FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893",
			"0000000000000000000000000000000000000000000000000000000000000001",
			"8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14" };

		private readonly int fn;

		public CryptoAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			CryptoEngine engine = CryptoHelper.getEngine();
			switch (fn)
			{
				case LOAD_KEYSTORE:
					try
					{
						engine.loadKeystore((string) sexp[0], ((string) sexp[1]).ToCharArray());
					}
					catch (Exception e)
					{
						return e.Message;
					}
					return null;
				case GET_KEY_ALIASES:
					return new ArrayList(engine.getKeyAliases());
				case SELECT_KEY:
					try
					{
						engine.selectPrivateKey((string) sexp[0], ((string) sexp[1]).ToCharArray());
					}
					catch (Exception e)
					{
						return e.Message;
					}
					CryptoHelper.getInstance().resetSessionPassword();
					return null;
				case SIGN:
					return Utils.bytesToHex(engine.sign(Utils.GetBytes((string) sexp[0])));
				case GENERATE_KEY:
					return generateKey((string) sexp[0], ((string) sexp[1]).ToCharArray(), (string) sexp[2],
						((string) sexp[3]).ToCharArray(), (string) sexp[4]);
			}
			return null;
		}

		/// <summary>
		/// Generates a key of the algorithm into the key store file (made when missing) under the alias,
		/// which is also the key's serial number, saves the store and gives the public key as the hex
		/// properties that the bank registers.
		/// </summary>
		private static Hashtable generateKey(string file, char[] storePass, string alias, char[] keyPass, string algorithm)
		{
			KeyStore ks;
			if (File.Exists(file))
				using (FileStream input = new FileStream(file, FileMode.Open))
					ks = KeyStore.load(input, storePass);
			else
				ks = new KeyStore();
			Hashtable pub = new Hashtable();
			pub["algorithm"] = algorithm;
			KeyGen gen;
			if (algorithm == GOST94)
			{
				Garrevik.Security.Core.GOST3410Params p = GOST3410ParamsWrapper.getLegacy().GetParams();
				gen = new STDKeyGenerator(p);
				gen.generate();
				pub["P"] = Utils.bytesToHex(p.GetP());
				pub["Q"] = Utils.bytesToHex(p.GetQ());
				pub["A"] = Utils.bytesToHex(p.GetA());
				pub["Y"] = Utils.bytesToHex(((GOST3410PublicKeyWrapper) gen.GetPublic()).GetY());
			}
			else if (algorithm == GOST2001)
			{
				byte[][] a = new byte[6][];
				for (int i = 0; i < 6; i++)
					a[i] = Utils.hexToBytes(CRYPTO_PRO_A[i]);
				GOST3410ECParamsWrapper p = new GOST3410ECParamsWrapper(a[0], a[1], a[2], a[3], a[4], a[5]);
				gen = new STDECKeyGenerator(p.Params);
				gen.generate();
				string[] names = { "P", "A", "B", "Q", "Px", "Py" };
				for (int i = 0; i < 6; i++)
					pub[names[i]] = CRYPTO_PRO_A[i];
				GOST3410ECPublicKeyWrapper key = (GOST3410ECPublicKeyWrapper) gen.GetPublic();
				pub["Qx"] = Utils.bytesToHex(key.GetQx());
				pub["Qy"] = Utils.bytesToHex(key.GetQy());
			}
			else
				throw new ArgumentException("Unknown key algorithm: " + algorithm);
			KeyInfo info = new KeyInfo();
			info.system_name = "";
			info.key_id = alias;
			info.key_alias = alias;
			info.crypto_type = CryptoFactory.STANDARD;
			ks.setKey(info, gen.GetPrivate(), keyPass);
			using (FileStream output = new FileStream(file, FileMode.Create))
				ks.store(new StreamWriter(output), storePass);
			return pub;
		}
	}
}
