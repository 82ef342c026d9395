/*
 * Stand-in for Garrevik.Security.Core (the maker's crypto library): GOST 28147-89 parameters, key,
 * the ECB, CFB and counter (gamma) modes and the MAC, handing the block cipher on to BouncyCastle.
 * DEFAULT_1 is taken as the S-box BouncyCastle names "E-A" (CryptoPro-A, RFC 4357), used throughout.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Garrevik.Security.Core
{
	public interface IInitable { }

	public interface IReset { }

	public class GOST28147CipherParams
	{
		public static readonly GOST28147CipherParams DEFAULT_1 = new GOST28147CipherParams(Gost28147Engine.GetSBox("E-A"));

		internal readonly byte[] sbox;

		private GOST28147CipherParams(byte[] sbox)
		{
			this.sbox = sbox;
		}

		internal ICipherParameters With(GOST28147SecretKey key)
		{
			return new ParametersWithSBox(new KeyParameter(key.key), sbox);
		}
	}

	public class GOST28147SecretKey
	{
		internal readonly byte[] key;

		public GOST28147SecretKey(byte[] key)
		{
			this.key = (byte[])key.Clone();
		}
	}

	public class GOST28147CipherECB
	{
		private readonly GOST28147CipherParams cipherParams;
		private readonly Gost28147Engine engine = new Gost28147Engine();

		public GOST28147CipherECB(GOST28147CipherParams cipherParams)
		{
			this.cipherParams = cipherParams;
		}

		/// <summary>opmode 0 encrypts, 1 decrypts.</summary>
		public void Init(int opmode, GOST28147SecretKey key)
		{
			engine.Init(opmode == 0, cipherParams.With(key));
		}

		/// <summary>len must be a whole number of 8-byte blocks.</summary>
		public void Crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			if (len % 8 != 0)
				throw new ArgumentException("ECB length not a multiple of 8: " + len);
			for (int i = 0; i < len; i += 8)
				engine.ProcessBlock(src, srcOff + i, dst, dstOff + i);
		}
	}

	/// <summary>Cipher feedback over 64-bit blocks; calls may split the data anywhere.</summary>
	public class GOST28147CipherCFB
	{
		private readonly GOST28147CipherParams cipherParams;
		private readonly Gost28147Engine engine = new Gost28147Engine();
		private readonly byte[] register = new byte[8];
		private readonly byte[] gamma = new byte[8];
		private int pos;
		private bool encrypting;

		public GOST28147CipherCFB(GOST28147CipherParams cipherParams)
		{
			this.cipherParams = cipherParams;
		}

		public void Init(int opmode, GOST28147SecretKey key, byte[] sync)
		{
			engine.Init(true, cipherParams.With(key));
			encrypting = opmode == 0;
			Array.Copy(sync, register, 8);
			pos = 8;
		}

		public void Crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			for (int i = 0; i < len; i++)
			{
				if (pos == 8)
				{
					engine.ProcessBlock(register, 0, gamma, 0);
					pos = 0;
				}
				byte b = src[srcOff + i];
				byte c = (byte)(b ^ gamma[pos]);
				register[pos++] = encrypting ? c : b;
				dst[dstOff + i] = c;
			}
		}
	}

	/// <summary>The GOST counter (gamma) mode, BouncyCastle's GOFB; calls may split the data anywhere.</summary>
	public class GOST28147CipherCTR
	{
		private readonly GOST28147CipherParams cipherParams;
		private readonly GOfbBlockCipher engine = new GOfbBlockCipher(new Gost28147Engine());
		private readonly byte[] gamma = new byte[8];
		private int pos;

		public GOST28147CipherCTR(GOST28147CipherParams cipherParams)
		{
			this.cipherParams = cipherParams;
		}

		public void Init(GOST28147SecretKey key, byte[] sync)
		{
			engine.Init(true, new ParametersWithIV(cipherParams.With(key), sync, 0, 8));
			pos = 8;
		}

		public void Crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			for (int i = 0; i < len; i++)
			{
				if (pos == 8)
				{
					Array.Clear(gamma, 0, 8);
					engine.ProcessBlock(gamma, 0, gamma, 0);
					pos = 0;
				}
				dst[dstOff + i] = (byte)(src[srcOff + i] ^ gamma[pos++]);
			}
		}
	}

	/// <summary>The GOST 28147-89 imitation (MAC), 4 bytes.</summary>
	public class GOST28147CipherMAC
	{
		private readonly GOST28147CipherParams cipherParams;
		private readonly Gost28147Mac mac = new Gost28147Mac();

		public GOST28147CipherMAC(GOST28147CipherParams cipherParams)
		{
			this.cipherParams = cipherParams;
		}

		public void Init(GOST28147SecretKey key)
		{
			mac.Init(cipherParams.With(key));
		}

		public void Update(byte[] data, int off, int len)
		{
			mac.BlockUpdate(data, off, len);
		}

		public byte[] DoFinal()
		{
			byte[] result = new byte[mac.GetMacSize()];
			mac.DoFinal(result, 0);
			return result;
		}
	}
}
