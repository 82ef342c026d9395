/*
 * Keeps private keys, encrypted, in memory under their aliases, and reads and writes the whole
 * store as an encrypted XML document. load detects the file format from its first bytes, decrypts
 * the content and parses each Entry into a KeyRecord. store writes the XML back in the format
 * family it was loaded from; a new store uses VER_2_0_19. setKey and getKey encrypt and decrypt a
 * single key with an OFB cipher whose key is a digest of the key id and the password, so both
 * calls need the same key id and password.
 */
using System;
using System.IO;
using System.Collections;

using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Util.Xml;
using Garrevik.Handy.Util;
using Garrevik.Security.Core;

namespace Garrevik.Handy.Security
{

	/// <title>Хранилище ключей</title>
	/// <summary>
	///  Класс предсатвляет собой узракализованное хранилище электронно-цифровых
	///  подписий.
	/// </summary>
	internal class KeyStore
	{

		/// <summary>
		/// Maps alias to KeyRecord; setting an existing alias replaces its record.
		/// </summary>
		private Hashtable entries = new Hashtable();
		public static byte[] CIPHER_SYNC = new byte[]
		{90,90,90,90,90,90,90,90};

		internal const int VER_2_0_1  = 201;
		internal const int VER_2_0_6  = 206;
		internal const int VER_2_0_13 = 213;
		internal const int VER_2_0_19 = 219;

		/// <summary>
		/// load sets this to the detected format, and store uses it to choose the output format.
		/// </summary>
		private int version = VER_2_0_19;

		public KeyStore()
		{
		}

		public int getVersion()
		{
			return version;
		}

		public static KeyStore load(Stream stream, char[] password)
		{

			if (stream == null) {
				throw new NullReferenceException("input stream");
			}

			BinaryReader br = new BinaryReader(stream);

			// The first 8 bytes choose the format. Two fixed signatures mark the older versions,
			// and anything else must be the start of the 108-byte header of VER_2_0_19.
			byte[] buf = br.ReadBytes(8);
			byte[] header = new byte[108];
			int cnt;
			int idx;
			int bytesRead;
			int storeVersion;


			if (buf[0] == 'i' &&
				buf[1] == 'B' &&
				buf[2] == 'K' &&
				buf[3] == 'S' &&
				buf[4] == 2 &&
				buf[5] == 0 &&
				buf[6] == 6 &&
				buf[7] == 0
			) { // v.2.6; OFB, no header
				storeVersion = VER_2_0_6;
			} else if (buf[0] == 'i' &&
				buf[1] == 'B' &&
				buf[2] == 'K' &&
				buf[3] == 'S' &&
				buf[4] == 2 &&
				buf[5] == 0 &&
				buf[6] == 19 &&
				buf[7] == 0
			) { // v.2.13; OFB, no header
				storeVersion = VER_2_0_13;
			} else {
				// учитываем, что может быть считан меньший объем вместо оставшегося

				Array.Copy(buf, 0, header, 0, 8);
				cnt = 0;

				idx = 8;
				// Read may return fewer bytes than asked for, so this loops until the header is
				// full or the stream ends.
				while (idx < header.Length)
				{
					cnt = br.Read(header, idx, header.Length - idx);
					if (cnt <= 0)
					{
						break;
					}
					idx += cnt;
				}

				// If checkHeader rejects the header with this password, loading stops with
				// IOException.
				if (FileKeystoreShielder.checkHeader(header, password))
				{
					storeVersion = VER_2_0_19;
				}
				else
				{

					throw new IOException("Not keystore.");
				}
			}

			byte[] rest = new byte[1024];
			MemoryStream content = new MemoryStream();

			if (storeVersion == VER_2_0_19)
			{
				// For VER_2_0_19 the header stays in front of the body, because decodeKeystore is
				// given the whole file.
				content.Write(header, 0, 108);
			}

			bytesRead = 0;
			while((bytesRead = br.Read(rest, 0, 1024)) > 0)
			{
				content.Write(rest, 0, bytesRead);
			}

			byte[] decode = content.ToArray();
			byte[] secretKey;
			STDCipherOFB cipher;

			if (storeVersion == VER_2_0_19) 
			{
				decode = FileKeystoreShielder.decodeKeystore(decode, password);
			}
			else
			{
				// For the older formats, the file key comes from the password alone. OFB
				// decryption applies the same keystream as encryption, so ENCRYPT_MODE decrypts
				// the buffer in place.
				secretKey = makeSecretKey(null, password);
				cipher = new STDCipherOFB(GOST28147CipherParams.DEFAULT_1);
				cipher.init(Cipher.ENCRYPT_MODE, secretKey, CIPHER_SYNC);
				cipher.crypt(decode, 0, decode, 0, decode.Length);
			}

			KeyStore ks = parseKeyStore(new StreamReader(new MemoryStream(decode)));

			// Keeps the detected format so that store writes back in the same family.
			ks.version = storeVersion;

			return ks;

		}

		public void setKey(KeyInfo info, PrivateKey plainKey, char[] keyPass)
		{
			if (info == null)	{
				throw new NullReferenceException("key info");
			}
			if (info.system_name == null) {
				throw new NullReferenceException("system name");
			}
			if (info.key_id == null) {
				throw new NullReferenceException("key id");
			}
			if (info.key_alias == null) {
				throw new NullReferenceException("key alias");
			}
			if (info.crypto_type == null) {
				throw new NullReferenceException("crypto type");
			}

			KeyInfo infoCopy = info.copy();

			// The key id is mixed into the secret, so getKey needs the same key id as well as the
			// password.
			byte[] secretKey = makeSecretKey(infoCopy.key_id, keyPass);	

			Cipher cipher = getCipherOFB(secretKey);

			byte[] encryptedKey = cipher.crypt(plainKey.GetEncoded());

			KeyRecord record = new KeyRecord(
				infoCopy, 
				encryptedKey,
				plainKey.GetAlgParams()
			);

			entries[infoCopy.key_alias] = record;

		}

		public PrivateKey getKey(String alias, char[] keyPass)
		{
			KeyRecord record = getKeyRecord(alias);

			KeyInfo info = record.getKeyInfo();

			byte[] encryptedKey = record.getKey();
			int keyVersion = record.getVersion();

			// Records read as VER_2_0_1, which includes entries with no version attribute, are
			// refused.
			if (keyVersion < VER_2_0_6)
			{
				throw new Exception(version + "." + keyVersion);
			}

			byte[] secretKey = makeSecretKey(info.key_id, keyPass);	

			Cipher cipher = getCipherOFB(secretKey);

			// Running the same OFB keystream again undoes the encryption done in setKey. No check
			// here tells whether keyPass was right; the bytes go to KeyFactory as they come out.
			encryptedKey = cipher.crypt(encryptedKey);

            AlgParamSpec param = record.getKeyParam();

            return KeyFactory.createPrivateKey(param, encryptedKey);

		}

		public KeyInfo getKeyInfo(String alias)
		{
			return getKeyRecord(alias).getKeyInfo().copy();
		}

		public AlgParamSpec getKeyParam(String alias)
		{
			return getKeyRecord(alias).getKeyParam();
		}


		public ICollection aliases()
		{
			// Returns the Hashtable's own key collection, not a copy, so setting or deleting keys
			// while enumerating it throws.
			return entries.Keys;
		}

		public ArrayList serials()
		{
			ArrayList list = new ArrayList();
			
			foreach (KeyRecord kr in entries.Values)
			{
				list.Add(kr.getKeyInfo().key_id);
			}
			return list;
		}
		public int size()
		{
			return entries.Count;
		}

		public bool containsKey(String alias)
		{
			return entries.ContainsKey(alias);
		}

		public void deleteKey(String alias)
		{
			entries.Remove(alias);
		}

		public void store(StreamWriter stream, char[] password)
		{
			XMLElement root = new XMLElement(true);
			root.setName("KeyStore");
			// parseKeyStore ignores this root attribute and reads only the child entries.
			root.setAttribute("Version", "2.013");


			foreach (KeyRecord kr in entries.Values)
			{
				root.addChild(kr.toXML());
			}

			MemoryStream bos = new MemoryStream();
			using (StreamWriter writer = new StreamWriter(bos, new System.Text.UTF8Encoding()))
			{
				root.write(writer);
				writer.Close();

				{
					byte[] xbytes;
					Cipher cipher;
					// A store loaded from one of the two older formats is written with the
					// signature that load reads as VER_2_0_13, encrypted with the password-only
					// key. A VER_2_0_19 store goes through FileKeystoreShielder.
					if (version != VER_2_0_19)
					{
						stream.BaseStream.Write(new byte[] { (byte)'i', (byte)'B', (byte)'K', (byte)'S', 0x02, 0x00, 0x13, 0x00 }, 0, 8);

						xbytes = makeSecretKey(null, password);
						cipher = getCipherOFB(xbytes);
						xbytes = cipher.crypt(bos.GetBuffer());
						stream.BaseStream.Write(xbytes, 0, xbytes.Length);
					}
					else
					{
                        FileKeystoreShielder.writeKeystore(stream, bos.GetBuffer(), password);
					}
					stream.Flush();
				}
			}
		} 

		static private byte[] makeSecretKey(String keyId, char[] password)
		{
			Digest md = CryptoFactory.getInstance().getDigestEngine();
			return makeSecretKey(keyId, password, md);
		}

		static Cipher getCipherOFB(byte[] key)
		{

			Cipher cipher = CryptoFactory.getInstance().getCipherOFB();

			cipher.init(Cipher.ENCRYPT_MODE, key, CIPHER_SYNC);

			return cipher;

		}

		static private byte[] makeSecretKey(String keyId, char[] password, Digest md)
		{
			char[] idChars; 

			// For example, key id K1 with password pw hashes the characters K1pw. A null id or
			// password adds nothing, which is how the file key is made from the password alone.
			if (keyId == null)
			{
				idChars = new char[0]; 
			}
			else
			{
				idChars = keyId.ToCharArray();
			}

			char[] passChars;

			if (password == null)
			{
				passChars = new char[0];
			}
			else
			{
				passChars = password;
			}

			char[] all = new char[idChars.Length + passChars.Length];

			for (int i = 0; i < idChars.Length; i++)
			{
				all[i] = idChars[i];
			}

			for (int i = 0; i < passChars.Length; i++)
			{
				all[i + idChars.Length] = passChars[i];
			}

			md.init(new byte[32]);

			md.update(Utils.charsToBytes(all));

			return md.doFinal();

		}

		static KeyStore parseKeyStore(StreamReader reader)
		{
			XMLElement node = new XMLElement(true);
			node.parseFromReader(reader);

			KeyStore keyStore = new KeyStore();
			// A later entry with an alias already seen replaces the earlier one.
			foreach (XMLElement e in node.children)
			{
				KeyRecord kr = KeyRecord.parseFrom(e);
                KeyInfo info = kr.getKeyInfo();
				keyStore.entries[info.key_alias] = kr;
			}
			return keyStore;
		}


		private KeyRecord getKeyRecord(String alias)
		{

			// The Hashtable returns null for an absent alias, and this becomes ArgumentException
			// below.
			KeyRecord result = (KeyRecord)entries[alias];

			if(result == null)	{
				throw new ArgumentException("No key alias: " + alias);
			}

			return result;

		}

	}

}
