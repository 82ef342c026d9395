/*
 * Stand-in for Garrevik.Security.Core (the maker's crypto library): GOST R 34.10-2001 (elliptic
 * curve) parameters, keys, key pairs, signing and verifying, handed on to BouncyCastle. Qc is the
 * compressed point (SEC 1), Qx and Qy the affine coordinates as long as the field.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math.EC;
using BigInt = Org.BouncyCastle.Math.BigInteger;

namespace Garrevik.Security.Core
{
	public class GOST3410ECParams
	{
		internal readonly ECDomainParameters bc;
		private readonly BigInt p, a, b;

		private GOST3410ECParams(BigInt p, BigInt a, BigInt b, BigInt q, BigInt px, BigInt py)
		{
			this.p = p;
			this.a = a;
			this.b = b;
			ECCurve curve = new FpCurve(p, a, b, q, BigInt.One);
			bc = new ECDomainParameters(curve, curve.CreatePoint(px, py), q);
		}

		public static GOST3410ECParams GetParams(byte[] p, byte[] a, byte[] b, byte[] q, byte[] Px, byte[] Py)
		{
			return new GOST3410ECParams(new BigInt(1, p), new BigInt(1, a), new BigInt(1, b), new BigInt(1, q), new BigInt(1, Px), new BigInt(1, Py));
		}

		public byte[] GetP() { return p.ToByteArrayUnsigned(); }

		public byte[] GetA() { return a.ToByteArrayUnsigned(); }

		public byte[] GetB() { return b.ToByteArrayUnsigned(); }

		public byte[] GetQ() { return bc.N.ToByteArrayUnsigned(); }

		public byte[] GetPx() { return bc.G.AffineXCoord.ToBigInteger().ToByteArrayUnsigned(); }

		public byte[] GetPy() { return bc.G.AffineYCoord.ToBigInteger().ToByteArrayUnsigned(); }

		public override bool Equals(object obj)
		{
			GOST3410ECParams other = obj as GOST3410ECParams;
			return other != null && p.Equals(other.p) && a.Equals(other.a) && b.Equals(other.b)
				&& bc.N.Equals(other.bc.N) && bc.G.Equals(other.bc.G);
		}
	}

	public class GOST3410ECPrivateKey
	{
		private readonly GOST3410ECParams keyParams;
		internal readonly ECPrivateKeyParameters bc;

		public GOST3410ECPrivateKey(GOST3410ECParams keyParams, byte[] d)
		{
			this.keyParams = keyParams;
			bc = new ECPrivateKeyParameters("ECGOST3410", new BigInt(1, d), keyParams.bc);
		}

		public byte[] GetD() { return bc.D.ToByteArrayUnsigned(); }

		public GOST3410ECParams GetParams() { return keyParams; }
	}

	public class GOST3410ECPublicKey
	{
		private readonly GOST3410ECParams keyParams;
		internal readonly ECPublicKeyParameters bc;

		public GOST3410ECPublicKey(GOST3410ECParams keyParams, byte[] qc)
			: this(keyParams, keyParams.bc.Curve.DecodePoint(qc))
		{
		}

		public GOST3410ECPublicKey(GOST3410ECParams keyParams, byte[] qx, byte[] qy)
			: this(keyParams, keyParams.bc.Curve.CreatePoint(new BigInt(1, qx), new BigInt(1, qy)))
		{
		}

		private GOST3410ECPublicKey(GOST3410ECParams keyParams, ECPoint q)
		{
			this.keyParams = keyParams;
			bc = new ECPublicKeyParameters("ECGOST3410", q, keyParams.bc);
		}

		public byte[] GetQc() { return bc.Q.GetEncoded(true); }

		public byte[] GetQx() { return bc.Q.AffineXCoord.GetEncoded(); }

		public byte[] GetQy() { return bc.Q.AffineYCoord.GetEncoded(); }

		public GOST3410ECParams GetParams() { return keyParams; }
	}

	public class GOST3410ECKeyPairGenerator
	{
		private readonly GOST3410ECParams keyParams;
		private readonly ECKeyPairGenerator generator = new ECKeyPairGenerator("ECGOST3410");
		private GOST3410ECPrivateKey privateKey;
		private GOST3410ECPublicKey publicKey;

		public GOST3410ECKeyPairGenerator(GOST3410ECParams keyParams, SecurePRNG prng)
		{
			this.keyParams = keyParams;
			generator.Init(new ECKeyGenerationParameters(keyParams.bc, prng.random));
		}

		public void Generate()
		{
			AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
			privateKey = new GOST3410ECPrivateKey(keyParams, ((ECPrivateKeyParameters)pair.Private).D.ToByteArrayUnsigned());
			publicKey = new GOST3410ECPublicKey(keyParams, ((ECPublicKeyParameters)pair.Public).Q.GetEncoded(true));
		}

		public GOST3410ECPrivateKey GetPrivate() { return privateKey; }

		public GOST3410ECPublicKey GetPublic() { return publicKey; }

		/// <summary>Q = d * P.</summary>
		public static GOST3410ECPublicKey GetPublicByPrivate(GOST3410ECPrivateKey privateKey)
		{
			ECDomainParameters domain = privateKey.GetParams().bc;
			return new GOST3410ECPublicKey(privateKey.GetParams(), domain.G.Multiply(privateKey.bc.D).GetEncoded(true));
		}
	}

	public class GOST3410ECSign
	{
		private readonly ECGost3410Signer signer = new ECGost3410Signer();
		private BigInt q;

		public void InitSign(GOST3410ECPrivateKey key, SecurePRNG prng)
		{
			q = key.bc.Parameters.N;
			signer.Init(true, new ParametersWithRandom(key.bc, prng.random));
		}

		public byte[] Sign(byte[] hash)
		{
			return Signature.Encode(signer.GenerateSignature(hash), q);
		}

		public void InitVerify(GOST3410ECPublicKey key)
		{
			signer.Init(false, key.bc);
		}

		public bool Verify(byte[] hash, byte[] sign)
		{
			BigInt[] rs = Signature.Decode(sign);
			return rs != null && signer.VerifySignature(hash, rs[0], rs[1]);
		}
	}
}
