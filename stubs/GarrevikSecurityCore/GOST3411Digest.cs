/*
 * Stand-in for Garrevik.Security.Core (the maker's crypto library): the GOST R 34.11-94 digest,
 * handed on to BouncyCastle's Gost3411Digest. Init sets the starting hash value; BouncyCastle has no
 * setter for it, so it is written into the digest's own state ("H") after each reset.
 */
using System;
using System.Reflection;
using Org.BouncyCastle.Crypto.Digests;

namespace Garrevik.Security.Core
{
	public class GOST3411Digest
	{
		private static readonly FieldInfo H = typeof(Gost3411Digest).GetField("H", BindingFlags.Instance | BindingFlags.NonPublic);

		private readonly Gost3411Digest digest;
		private byte[] iv = new byte[32];

		public GOST3411Digest(GOST28147CipherParams cipherParams)
		{
			digest = new Gost3411Digest(cipherParams.sbox);
		}

		public void Init(byte[] iv)
		{
			this.iv = (byte[])iv.Clone();
			restart();
		}

		public void Update(byte[] data, int off, int len)
		{
			digest.BlockUpdate(data, off, len);
		}

		/// <summary>The hash; the digest starts again from the value given to Init.</summary>
		public byte[] DoFinal()
		{
			byte[] result = new byte[32];
			digest.DoFinal(result, 0);
			restart();
			return result;
		}

		private void restart()
		{
			digest.Reset();
			Array.Copy(iv, (byte[])H.GetValue(digest), 32);
		}
	}
}
