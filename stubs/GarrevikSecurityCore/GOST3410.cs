/*
 * Stand-in for Garrevik.Security.Core (the maker's crypto library): GOST R 34.10-94 parameters,
 * keys, key pairs, signing and verifying, handed on to BouncyCastle. Numbers travel as unsigned
 * big-endian bytes; a signature is r || s, each as long as q.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using BigInt = Org.BouncyCastle.Math.BigInteger;

namespace Garrevik.Security.Core
{
	public class GOST3410Params
	{
		internal readonly Gost3410Parameters bc;

		private GOST3410Params(Gost3410Parameters bc)
		{
			this.bc = bc;
		}

		public static GOST3410Params GetParams(byte[] p, byte[] q, byte[] a)
		{
			return new GOST3410Params(new Gost3410Parameters(new BigInt(1, p), new BigInt(1, q), new BigInt(1, a)));
		}

		public byte[] GetP() { return bc.P.ToByteArrayUnsigned(); }

		public byte[] GetQ() { return bc.Q.ToByteArrayUnsigned(); }

		public byte[] GetA() { return bc.A.ToByteArrayUnsigned(); }

		public override bool Equals(object obj)
		{
			GOST3410Params other = obj as GOST3410Params;
			return other != null && bc.P.Equals(other.bc.P) && bc.Q.Equals(other.bc.Q) && bc.A.Equals(other.bc.A);
		}
	}

	public class GOST3410PrivateKey
	{
		private readonly GOST3410Params keyParams;
		internal readonly Gost3410PrivateKeyParameters bc;

		public GOST3410PrivateKey(GOST3410Params keyParams, byte[] x)
		{
			this.keyParams = keyParams;
			bc = new Gost3410PrivateKeyParameters(new BigInt(1, x), keyParams.bc);
		}

		public byte[] GetX() { return bc.X.ToByteArrayUnsigned(); }

		public GOST3410Params GetParams() { return keyParams; }
	}

	public class GOST3410PublicKey
	{
		private readonly GOST3410Params keyParams;
		internal readonly Gost3410PublicKeyParameters bc;

		public GOST3410PublicKey(GOST3410Params keyParams, byte[] y)
		{
			this.keyParams = keyParams;
			bc = new Gost3410PublicKeyParameters(new BigInt(1, y), keyParams.bc);
		}

		public byte[] GetY() { return bc.Y.ToByteArrayUnsigned(); }

		public GOST3410Params GetParams() { return keyParams; }
	}

	public class GOST3410KeyPairGenerator
	{
		private readonly GOST3410Params keyParams;
		private readonly Gost3410KeyPairGenerator generator = new Gost3410KeyPairGenerator();
		private GOST3410PrivateKey privateKey;
		private GOST3410PublicKey publicKey;

		public GOST3410KeyPairGenerator(GOST3410Params keyParams, SecurePRNG prng)
		{
			this.keyParams = keyParams;
			generator.Init(new Gost3410KeyGenerationParameters(prng.random, keyParams.bc));
		}

		public void Generate()
		{
			AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
			privateKey = new GOST3410PrivateKey(keyParams, ((Gost3410PrivateKeyParameters)pair.Private).X.ToByteArrayUnsigned());
			publicKey = new GOST3410PublicKey(keyParams, ((Gost3410PublicKeyParameters)pair.Public).Y.ToByteArrayUnsigned());
		}

		public GOST3410PrivateKey GetPrivate() { return privateKey; }

		public GOST3410PublicKey GetPublic() { return publicKey; }

		/// <summary>y = a^x mod p.</summary>
		public static GOST3410PublicKey GetPublicByPrivate(GOST3410PrivateKey privateKey)
		{
			Gost3410Parameters p = privateKey.GetParams().bc;
			return new GOST3410PublicKey(privateKey.GetParams(), p.A.ModPow(privateKey.bc.X, p.P).ToByteArrayUnsigned());
		}
	}

	public class GOST3410Sign
	{
		private readonly Gost3410Signer signer = new Gost3410Signer();
		private BigInt q;

		public void InitSign(GOST3410PrivateKey key, SecurePRNG prng)
		{
			q = key.bc.Parameters.Q;
			signer.Init(true, new ParametersWithRandom(key.bc, prng.random));
		}

		public byte[] Sign(byte[] hash)
		{
			return Signature.Encode(signer.GenerateSignature(hash), q);
		}

		public void InitVerify(GOST3410PublicKey key)
		{
			signer.Init(false, key.bc);
		}

		public bool Verify(byte[] hash, byte[] sign)
		{
			BigInt[] rs = Signature.Decode(sign);
			return rs != null && signer.VerifySignature(hash, rs[0], rs[1]);
		}
	}

	/// <summary>r || s, each left-padded to the byte length of q.</summary>
	internal static class Signature
	{
		internal static byte[] Encode(BigInt[] rs, BigInt q)
		{
			int n = (q.BitLength + 7) / 8;
			byte[] result = new byte[2 * n];
			for (int i = 0; i < 2; i++)
			{
				byte[] v = rs[i].ToByteArrayUnsigned();
				Array.Copy(v, 0, result, (i + 1) * n - v.Length, v.Length);
			}
			return result;
		}

		internal static BigInt[] Decode(byte[] sign)
		{
			if (sign == null || sign.Length == 0 || sign.Length % 2 != 0)
				return null;
			int n = sign.Length / 2;
			return new BigInt[] { new BigInt(1, sign, 0, n), new BigInt(1, sign, n, n) };
		}
	}
}
