/*
 * Encrypts and decrypts a keystore byte image with a password. writeKeystore writes, and
 * decodeKeystore reads, this layout: a 32-byte random salt; a 72-byte header encrypted with keys
 * derived from the salt and password; a 4-byte MAC of the plain header; the body, encrypted with
 * random keys carried in that header; and a 4-byte MAC of the plain body. CryptParam holds the
 * secret key, 8-byte sync key and integrity key for each of the two layers. It gets them from the
 * password and salt, draws them at random, or parses them from a decrypted header.
 */
using System;
using System.IO;
using Garrevik.Handy.Util;
using Garrevik.Handy.Security.Gost;


namespace Garrevik.Handy.Security
{
	internal class FileKeystoreShielder
	{
		private const int HEADER_LENGTH = 72;
		/// <summary>
		/// 32 salt + 72 header + 4 header MAC + 4 body MAC = 112, the size of a keystore with an
		/// empty body.
		/// </summary>
		private const int MIN_KEYSTORE_LENGTH = 112;
		private const int ENCRYPT_MODE = 0;
		private const int DECRYPT_MODE = 1;

		/// <returns> T, если Keystore корректно защищен
		/// F, если сбой
		/// </returns>
		public static bool checkHeader(byte[] header, char[] password)
		{
			try
			{
				// A null result (input shorter than 108 bytes) and a header MAC mismatch both give
				// false. Exception types other than IOException are not caught here.
				return !(decodeHeader(header, password) == null);
			}
			catch (System.IO.IOException ex)
			{
			}
			return false;
		}

		/// <summary>	Разбирает keystore. </summary>
		/// <param name="keystore">	the keystore. </param>
		/// <param name="password">	пароль. </param>
		/// <returns>	CryptParam. </returns>
		private static CryptParam decodeHeader(byte[] keystore, char[] password)
		{
			// 112 - 4 = 108 bytes covers the salt, header and header MAC; the body MAC is not
			// needed to check the header. Shorter input returns null instead of throwing.
			if (keystore.Length < MIN_KEYSTORE_LENGTH - 4)
			{
				return null;
			}
			byte[] salt = new byte[32];
			System.Array.Copy(keystore, 0, salt, 0, salt.Length);
			
			int pos = 32;

			CryptParam param = new CryptParam(salt, password);
			// Decrypts bytes 32 to 103 with the password-derived keys. The plain result is the
			// 72-byte block of body keys that CryptParam(byte[]) splits up.
			byte[] decoded = crypt(keystore, pos, HEADER_LENGTH, DECRYPT_MODE, param);

			
			CryptParam bodyParam = new CryptParam(decoded);

			pos += HEADER_LENGTH;
			byte[] storedMac = new byte[4];
			System.Array.Copy(keystore, pos, storedMac, 0, 4);
			// The MAC is checked over the decrypted header under the password-derived integrity
			// key, so a wrong password shows up here as a checksum error.
			if (!Utils.Equals(mac(decoded, 0, decoded.Length, param), storedMac))
			{
				throw new System.IO.IOException("Header checksum error");
			}
			return bodyParam;
		}

		/// <summary>	Расшифровать keystore. </summary>
		/// <param name="keystore">	the keystore. </param>
		/// <param name="password">	пароль. </param>
		/// <returns>	Тело keystore. </returns>
		public static byte[] decodeKeystore(byte[] keystore, char[] password)
		{
			CryptParam bodyParam = decodeHeader(keystore, password);
			// Input under 108 bytes gets a null header from decodeHeader and ends here as well.
			// Passing this check needs at least one body byte.
			if (keystore.Length <= MIN_KEYSTORE_LENGTH)
			{
				throw new System.IO.IOException("Not keystore");
			}

			int pos = 32 + HEADER_LENGTH + 4;
			// The body is everything from offset 108 up to the last 4 bytes. For example, a
			// 150-byte input gives a 38-byte body.
			byte[] decoded = crypt(keystore, pos, keystore.Length - 4 - pos, DECRYPT_MODE, bodyParam);

			pos += decoded.Length;
			byte[] storedMac = new byte[4];
			System.Array.Copy(keystore, keystore.Length - 4, storedMac, 0, 4);
			if (!Utils.Equals(mac(decoded, 0, decoded.Length, bodyParam), storedMac))
			{
				throw new System.IO.IOException("Body checksum error");
			}
			return decoded;
		}
		public static void writeKeystore(StreamWriter stream, byte[] body, char[] password)
		{
			Garrevik.Handy.Security.Gost.RndGen rnd = CryptoFactory.getInstance().getRndGenerator();

			// A new salt on each write means the password-derived header keys differ on every
			// save, even for the same password.
			byte[] salt=new byte[32];
			rnd.nextBytes(salt);

			CryptParam headerParam = new CryptParam(salt, password);
			// Body keys are random and are stored only inside the encrypted header, so the
			// password is needed only to unwrap them.
			CryptParam bodyParam = new CryptParam(rnd);

			Stream output = stream.BaseStream;
			writeBytes(output, salt);

			byte[] header = bodyParam.getBytes();

			writeBytes(output, crypt(header, 0, header.Length, ENCRYPT_MODE, headerParam));
			writeBytes(output, mac(header, 0, header.Length, headerParam));

			writeBytes(output, crypt(body, 0, body.Length, ENCRYPT_MODE, bodyParam));
			writeBytes(output, mac(body, 0, body.Length, bodyParam));
			stream.Flush();
		}

		private static void writeBytes(Stream output, byte[] data)
		{
			output.Write(data, 0, data.Length);
		}

		private static byte[] crypt(byte[] data, int off, int len, int mode, CryptParam cp)
		{
			Cipher cipher = CryptoFactory.getInstance().getCipherOFB();
			// Each call builds a new OFB cipher from the given keys, so separate encrypt and
			// decrypt calls share no cipher state.
			cipher.init(mode, cp.getSecretKey(), cp.getSyncKey());
			return cipher.crypt(data, off, len);
		}
		private static byte[] mac(byte[] data, int off, int len, CryptParam cp)
		{
			Mac mac = CryptoFactory.getInstance().getMacEngine();
			mac.init(cp.getIntegrityKey());
			mac.update(data, off, len);
			return mac.doFinal();
		}

		private class CryptParam
		{
			private static byte[] DIGEST_IV = new byte[]{ 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90, 90 };
			private static byte[] SECRET_KEY_DIVERSIFIER = new byte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
			private static byte[] INTEGRITY_KEY_DIVERSIFIER = new byte[]{ 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
			private static byte[] SYNC_KEY_DIVERSIFIER = new byte[]{ 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3 };
			private const int DIGEST_INPUT_BLOCK_SIZE = 32;
			private const int ITERATION_COUNT = 1024;
			private byte[] secretKey;
			private byte[] syncKey;
			private byte[] integrityKey;
			public CryptParam(byte[] salt, char[] password)
			{
				// Each of the three keys runs produceKeyMaterial with its own diversifier, so the
				// same salt and password give different secret, sync and integrity keys. Only the
				// first 8 bytes of the sync result are kept.
				secretKey = produceKeyMaterial(salt, password, SECRET_KEY_DIVERSIFIER);
				byte[] temp = produceKeyMaterial(salt, password, SYNC_KEY_DIVERSIFIER);
				syncKey = new byte[8];
				System.Array.Copy(temp, 0, syncKey, 0, syncKey.Length);
				integrityKey = produceKeyMaterial(salt, password, INTEGRITY_KEY_DIVERSIFIER);
			}
			public CryptParam(RndGen rnd)
			{
				secretKey = new byte[32];
				rnd.nextBytes(secretKey);
				syncKey = new byte[8];
				rnd.nextBytes(syncKey);
				integrityKey = new byte[32];
				rnd.nextBytes(integrityKey);
			}
			/// <summary>
			/// Reads the layout that getBytes writes: bytes 0 to 31 are the secret key, 32 to 39
			/// the sync key, and 40 to 71 the integrity key.
			/// </summary>
			public CryptParam(byte[] b)
			{
				secretKey = new byte[32];
				System.Array.Copy(b, 0, secretKey, 0, secretKey.Length);
				syncKey = new byte[8];
				System.Array.Copy(b, 32, syncKey, 0, syncKey.Length);
				integrityKey = new byte[32];
				System.Array.Copy(b, 40, integrityKey, 0, integrityKey.Length);
			}

			public byte[] getSecretKey()
			{
				return secretKey;
			}

			public byte[] getSyncKey()
			{
				return syncKey;
			}

			public byte[] getIntegrityKey()
			{
				return integrityKey;
			}

			public byte[] getBytes()
			{
				byte[] result = new byte[HEADER_LENGTH];
				System.Array.Copy(secretKey, 0, result, 0, secretKey.Length);
				System.Array.Copy(syncKey, 0, result, 32, syncKey.Length);
				System.Array.Copy(integrityKey, 0, result, 40, integrityKey.Length);
				return result;
			}

			/// <summary>Производим формирование ключевого материала</summary>
			/// <param name="salt">Значимая часть гаммы</param>
			/// <param name="password">Пароль</param>
			/// <param name="diversifier">Параметр совербиения ключевого материала</param>
			/// <returns>Сформированный ключ</returns>
			private byte[] produceKeyMaterial(byte[] salt, char[] password, byte[] diversifier)
			{
				Digest hash = CryptoFactory.getInstance().getDigestEngine();
				// The hash input is the password padded by concatenateCopies, then the salt padded
				// the same way, then the 32-byte diversifier. The loop below feeds the digest its
				// own output 1024 more times.
				hash.init(DIGEST_IV);
				byte[] pass = concatenateCopies(Utils.charsToBytes(password));
				hash.update(pass, 0, pass.Length);
				byte[] saltCopies = concatenateCopies(salt);
				hash.update(saltCopies, 0, saltCopies.Length);
				hash.update(diversifier, 0, diversifier.Length);
				byte[] hval = hash.doFinal();
				for (int i = 0; i < ITERATION_COUNT; i++)
				{
					hash.update(hval, 0, hval.Length);
					hval = hash.doFinal();
				}
				return hval;
			}
			/// <summary>Дополняет массив до кратности размеру входного блока хэш-функции
			/// его собственными копиями</summary>							
			/// <param name="b">массив, требующей дополнения</param>
			/// <returns>сгенерированный массив размера кратного размеру входного блока
			/// хэш-функции</returns>
			private byte[] concatenateCopies(byte[] b)
			{
				// An empty password or salt adds nothing to the hash.
				if (b.Length == 0)
				{
					return new byte[0];
				}
				// Rounds the length up to a multiple of 32: 10 gives 32, 32 gives 32, and 40 gives
				// 64.
				int wholeCount = b.Length % DIGEST_INPUT_BLOCK_SIZE == 0? b.Length / DIGEST_INPUT_BLOCK_SIZE: b.Length / DIGEST_INPUT_BLOCK_SIZE + 1;
				byte[] res = new byte[DIGEST_INPUT_BLOCK_SIZE * wholeCount];
				int index = res.Length;
				// The array is filled from the end. For a 10-byte input, res has 32 bytes and
				// halfCount is 2, so b[0..1] go to res[30..31] and whole copies go at 20, 10 and
				// 0. For a 40-byte input, b[0..23] lands at 40 and a full copy at 0.
				int halfCount = res.Length % b.Length;
				if (halfCount != 0)
				{
					index -= halfCount;
					System.Array.Copy(b, 0, res, index, halfCount);
				}
				index -= b.Length;
				for (; index >= 0; index -= b.Length)
				{
					System.Array.Copy(b, 0, res, index, b.Length);
				}
				return res;
			}
		}
	}
}
