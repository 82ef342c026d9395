/*
 * Server side of GSL, the client's secure link (002 src/Net/GSL), over BouncyCastle: the RSA key
 * pair whose public half the client's settings hold, the handshake, and encrypted records both ways.
 *
 * Handshake (ClientHandshaker): client sends 8 bytes (its clock ticks); server sends a 32-byte
 * session ID; client sends RSA(session ID | encKey | decKey | hashKey), raw modPow of the 128 bytes as
 * an unsigned number, written as a signed big-endian integer of any length; server answers
 * MAC(keys[0..64]) | MAC(keys[64..128]), 4 bytes each, keyed with hashKey.
 * Records (InputRecord/OutputRecord): 2-byte big-endian length, data encrypted with GOST 28147 in its
 * gamma (counter) mode, sync 8 zero bytes, one running gamma per direction (client's encKey for
 * client->server, decKey for server->client), then a 4-byte GOST 28147 MAC, keyed with hashKey, over
 * the length bytes and the plain data; the MAC starts afresh for every record.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace BankServer
{
	public static class Gost
	{
		/// <summary>
		/// The S-box of GOST28147CipherParams.DEFAULT_1 in the client's crypto replacement
		/// (stubs/ Garrevik.Security.Core, issue 3): it must name the same BouncyCastle S-box there
		/// ("Default", "E-TEST", "E-A".."E-D", "Param-Z", "D-TEST", "D-A").
		/// </summary>
		public const string SBOX = "E-A";

		public static byte[] SBox { get { return Gost28147Engine.GetSBox(SBOX); } }

		public static byte[] mac(byte[] key, byte[] b, int off, int len)
		{
			Gost28147Mac m = new Gost28147Mac();
			m.Init(new ParametersWithSBox(new KeyParameter(key), SBox));
			m.BlockUpdate(b, off, len);
			byte[] res = new byte[m.GetMacSize()];
			m.DoFinal(res, 0);
			return res;
		}
	}

	/// <summary>GOST 28147 gamma as a byte stream: the gamma runs on across calls (and records).</summary>
	public class Gamma
	{
		private GOfbBlockCipher cipher = new GOfbBlockCipher(new Gost28147Engine());
		private byte[] zero = new byte[8], gamma = new byte[8];
		private int pos = 8;

		public Gamma(byte[] key)
		{
			cipher.Init(true, new ParametersWithIV(new ParametersWithSBox(new KeyParameter(key), Gost.SBox), new byte[8]));
		}

		public void crypt(byte[] b, int off, int len)
		{
			for (int i = off; i < off + len; i++)
			{
				if (pos == 8)
				{
					cipher.ProcessBlock(zero, 0, gamma, 0);
					pos = 0;
				}
				b[i] ^= gamma[pos++];
			}
		}
	}

	/// <summary>The server's RSA key pair, kept as a properties file of hex numbers.</summary>
	public class GslKey
	{
		public BigInteger modulus, publicExponent, privateExponent;

		public static GslKey loadOrCreate(string path)
		{
			GslKey k = new GslKey();
			if (File.Exists(path))
			{
				Hashtable p = Props.load(path);
				k.modulus = new BigInteger((string) p["RSAModulus"], 16);
				k.publicExponent = new BigInteger((string) p["RSAPublicExponent"], 16);
				k.privateExponent = new BigInteger((string) p["RSAPrivateExponent"], 16);
				Log.info("GSL key read from " + path);
				return k;
			}
			RsaKeyPairGenerator gen = new RsaKeyPairGenerator();
			gen.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), 1024, 80));
			var pair = gen.GenerateKeyPair();
			RsaPrivateCrtKeyParameters priv = (RsaPrivateCrtKeyParameters) pair.Private;
			k.modulus = priv.Modulus;
			k.publicExponent = priv.PublicExponent;
			k.privateExponent = priv.Exponent;
			File.WriteAllText(path, "# The bank stand-in's GSL RSA key pair (hex). Its public half goes to the client's public_gsl.\n"
				+ k.publicSettings() + "RSAPrivateExponent=" + hex(k.privateExponent) + "\n");
			Log.info("GSL key generated and saved to " + path);
			return k;
		}

		public static string hex(BigInteger v)
		{
			return BitConverter.ToString(v.ToByteArrayUnsigned()).Replace("-", "");
		}

		/// <summary>The lines of the client's public_gsl file (ConnectionProperties, IBTPClient.initGslContext).</summary>
		public string publicSettings()
		{
			return "RSAModulus=" + hex(modulus) + "\nRSAPublicExponent=" + hex(publicExponent) + "\n";
		}

		public BigInteger decrypt(byte[] c)
		{
			return new BigInteger(1, c).ModPow(privateExponent, modulus);
		}
	}

	/// <summary>One accepted connection after the handshake: reads and writes plain data as records.</summary>
	public class GslStream : Stream
	{
		public const int MAX_DATA = 32764; // Record.BUFFER_SIZE - MAC_SIZE - LENGTH_SIZE
		private Stream net;
		private Gamma inGamma, outGamma;
		private byte[] hashKey;
		private byte[] rec = new byte[0];
		private int recPos;
		private MemoryStream pending = new MemoryStream();
		private string tag;

		private GslStream(Stream net, string tag)
		{
			this.net = net;
			this.tag = tag;
		}

		/// <summary>Runs the server side of the handshake on a fresh connection.</summary>
		public static GslStream accept(NetworkStream net, GslKey key, string tag)
		{
			GslStream s = new GslStream(net, tag);
			byte[] hello = s.readFully(8);
			long ticks = 0;
			for (int i = 0; i < 8; i++)
				ticks = (ticks << 8) | hello[i];
			Log.info(tag + "CLIENT_HELLO, client clock " + new DateTime(Math.Max(0, Math.Min(ticks, DateTime.MaxValue.Ticks))).ToString("yyyy-MM-dd HH:mm:ss"));

			byte[] sessionID = new byte[32];
			new SecureRandom().NextBytes(sessionID);
			sessionID[0] &= 0x7F; // the 128 key bytes stay below a 1024-bit modulus
			net.Write(sessionID, 0, 32);
			Log.info(tag + "SERVER_HELLO, session ID " + Utils.toHex(sessionID, 0, 8) + "...");

			// The ciphertext's length is not sent: read until it decrypts to our session ID.
			byte[] keys = null;
			MemoryStream c = new MemoryStream();
			byte[] buf = new byte[512];
			int modLen = key.modulus.BitLength / 8 + 2;
			while (keys == null)
			{
				int n = net.Read(buf, 0, buf.Length);
				if (n <= 0 || c.Length + n > modLen)
					throw new IOException("KEYS_EXCHANGE: no valid key block (" + (c.Length + Math.Max(n, 0)) + " bytes)");
				c.Write(buf, 0, n);
				byte[] m = key.decrypt(c.ToArray()).ToByteArrayUnsigned();
				if (m.Length > 128)
					continue;
				byte[] k = new byte[128];
				Array.Copy(m, 0, k, 128 - m.Length, m.Length);
				if (Utils.equal(k, 0, sessionID, 0, 32))
					keys = k;
			}
			byte[] encKey = Utils.sub(keys, 32, 32), decKey = Utils.sub(keys, 64, 32), hashKey = Utils.sub(keys, 96, 32);
			Log.info(tag + "KEYS_EXCHANGE, " + c.Length + " bytes, session ID matches");

			byte[] fin = new byte[8];
			Array.Copy(Gost.mac(hashKey, keys, 0, 64), 0, fin, 0, 4);
			Array.Copy(Gost.mac(hashKey, keys, 64, 64), 0, fin, 4, 4);
			net.Write(fin, 0, 8);
			Log.info(tag + "FINISH sent, records encrypted from here on");

			s.inGamma = new Gamma(encKey);
			s.outGamma = new Gamma(decKey);
			s.hashKey = hashKey;
			return s;
		}

		private byte[] readFully(int len)
		{
			byte[] b = new byte[len];
			int got = 0;
			while (got < len)
			{
				int n = net.Read(b, got, len - got);
				if (n <= 0)
					throw new EndOfStreamException("connection closed after " + got + " of " + len + " bytes");
				got += n;
			}
			return b;
		}

		/// <summary>Reads one record; false at a clean end of the connection.</summary>
		private bool readRecord()
		{
			byte[] lb = new byte[2];
			int n = net.Read(lb, 0, 1);
			if (n <= 0)
				return false;
			lb[1] = readFully(1)[0];
			int len = (lb[0] << 8) | lb[1];
			if (len > MAX_DATA)
				throw new IOException("record length " + len + " too large");
			byte[] body = readFully(len + 4);
			inGamma.crypt(body, 0, len);
			byte[] m = new byte[2 + len];
			Array.Copy(lb, m, 2);
			Array.Copy(body, 0, m, 2, len);
			if (!Utils.equal(Gost.mac(hashKey, m, 0, m.Length), 0, body, len, 4))
				throw new IOException("record MAC mismatch: data altered or keys differ");
			rec = Utils.sub(body, 0, len);
			recPos = 0;
			Log.info(tag + "record in: " + len + " bytes");
			return true;
		}

		public override int Read(byte[] b, int off, int len)
		{
			while (recPos >= rec.Length)
				if (!readRecord())
					return 0;
			int n = Math.Min(len, rec.Length - recPos);
			Array.Copy(rec, recPos, b, off, n);
			recPos += n;
			return n;
		}

		public override void Write(byte[] b, int off, int len)
		{
			pending.Write(b, off, len);
		}

		public override void Flush()
		{
			byte[] all = pending.ToArray();
			pending.SetLength(0);
			for (int off = 0; off < all.Length; off += MAX_DATA)
			{
				int len = Math.Min(MAX_DATA, all.Length - off);
				byte[] r = new byte[2 + len + 4];
				r[0] = (byte) (len >> 8);
				r[1] = (byte) len;
				Array.Copy(all, off, r, 2, len);
				byte[] m = Gost.mac(hashKey, r, 0, 2 + len);
				outGamma.crypt(r, 2, len);
				Array.Copy(m, 0, r, 2 + len, 4);
				net.Write(r, 0, r.Length);
				Log.info(tag + "record out: " + len + " bytes");
			}
			net.Flush();
		}

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override long Seek(long o, SeekOrigin s) { throw new NotSupportedException(); }
		public override void SetLength(long v) { throw new NotSupportedException(); }
	}
}
