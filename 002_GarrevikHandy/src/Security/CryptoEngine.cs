/*
 * Keeps one keystore file and one selected private key, and uses them to produce signatures,
 * random bytes and a derived shared value. A caller first loads or creates a keystore, then
 * selects a key by alias and password. The keystore password, key password and key info are kept
 * as copies, so copy() can rebuild an equal engine by reading the same file. Signing and
 * getSharedKey reread the keystore from disk on every call and stop unless the file still holds
 * the selected key's id. Selecting a key also decides whether the digest is byte-reversed before
 * signing.
 */
using System;
using System.Collections;
using System.Security;
using System.Security.Principal;
using System.IO;
using Garrevik.Handy.Util;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Util.Xml;
using Garrevik.Security.Core;

namespace Garrevik.Handy.Security
{
	public class CryptoEngine
	{
		private  String keystoreFullPath;
		private  char[] ksPass;
		private  KeyStore ks;
		private  char[] keyPass;
		private  KeyInfo keyInfo;
		private Sign signEngine;
		private  Digest digestEngine;
		private  RndGen rndGenerator;

		/// <summary>
		/// Set for each key in selectPrivateKey and read by sign. It is true only for keys whose
		/// parameters are GOST3410ECParamsWrapper.
		/// </summary>
		private bool swapByteOrder = true;

		public CryptoEngine()
		{

			CryptoFactory factory = CryptoFactory.getInstance();
			digestEngine =factory.getDigestEngine();
			// One digest engine is set up here and reused by every sign call on this instance.
			digestEngine.init(new byte[32]);
		}
		public  void createKeystore(System.String fileName)
		{
			ks = new KeyStore();
			// Only a new empty keystore and the target path are set; ksPass and the selected key
			// stay as they were. Because sign and copy read this path from disk, the keystore must
			// be saved first.
			keystoreFullPath = fileName;
		}
		public  void loadKeystore(System.String fileName, char[] ksPass)
		{
			if (fileName == null)
			{
				throw new System.ArgumentException("null keystore file name");
			}
			this.ks = readKeystore(fileName, ksPass);
			this.keystoreFullPath = fileName;
			if (ksPass != null)
			{
				this.ksPass = new char[ksPass.Length];
				System.Array.Copy(ksPass, 0, this.ksPass, 0,ksPass.Length);
			}
			else
			{
				this.ksPass = null;
			}
			// Clears any earlier selection, so calls that need a key throw until selectPrivateKey
			// is called for the new keystore.
			this.keyInfo = null;
			this.keyPass = null;
		}
		private  KeyStore readKeystore(System.String fileName, char[] ksPass)
		{
			using(FileStream inputStream = new FileStream(fileName, FileMode.Open))
			{
				return KeyStore.load(inputStream, ksPass);
			}
		}
		public  System.Collections.ICollection getKeyAliases()
		{
			if (ks == null)
			{
				throw new System.NullReferenceException("keystore not loaded");
			}
			return ks.aliases();
		}
		public  bool containsKey(System.String alias)
		{
			if (ks == null)
			{
				throw new System.NullReferenceException("keystore not loaded");
			}
			return ks.containsKey(alias);
		}
		public  void selectPrivateKey(System.String alias, char[] keyPass)
		{
			if (ks == null)
			{
				throw new System.NullReferenceException("keystore not loaded");
			}

			var privateKey=ks.getKey(alias,keyPass);
			bool isEC = false;
			isEC = privateKey.GetAlgParams() is GOST3410ECParamsWrapper;
			if (isEC)
			{
				swapByteOrder = true;
			}
			else
			{
				swapByteOrder = false;
			}


			// The sign engine is chosen from the alias's key parameters and started with a second
			// lookup of the same key. keyInfo is set only after both steps succeed.
			this.signEngine=CryptoFactory.getInstance().getSignEngine(ks.getKeyParam(alias));
			this.signEngine.initSign(ks.getKey(alias,keyPass));
			
			this.keyInfo = ks.getKeyInfo(alias);
			if (keyPass != null)
			{
				this.keyPass = new char[keyPass.Length];
				System.Array.Copy(keyPass, 0, this.keyPass, 0, keyPass.Length);
			}
			else
			{
				this.keyPass = null;
			}
		}
		public  System.String getKeySN()
		{
			if (keyInfo == null)
			{
				throw new System.NullReferenceException("key not selected");
			}
			return keyInfo.key_id;
		}
		public  int getSystemID()
		{
			if (keyInfo == null)
			{
				throw new System.NullReferenceException("key not selected");
			}
			return keyInfo.system_id;
		}
		public  void storeSelectedKey(char[] newPass)
		{
			if (keyInfo == null)
			{
				throw new System.NullReferenceException("key not selected");
			}
			// Re-stores the selected key under newPass, using the current keyPass to read it. This
			// changes the keystore in memory only; the file changes only on saveKeystore.
			ks.setKey(keyInfo, ks.getKey(keyInfo.key_alias, keyPass), newPass);
			keyPass = newPass == null ? null : (char[])newPass.Clone();
		}
		public  void saveKeystore(char[] ksPass)
		{
			if (ks == null)
			{
				throw new System.NullReferenceException("no keystore");
			}
			using (FileStream os = new FileStream(keystoreFullPath, FileMode.Create))
				ks.store(new StreamWriter(os), ksPass);
			if (ksPass != null)
			{
				this.ksPass = new char[ksPass.Length];
				System.Array.Copy(ksPass, 0, this.ksPass, 0, ksPass.Length);
			}
			else
			{
				this.ksPass = null;
			}
		}
		public  byte[] sign(byte[] data)
		{
			if (keyInfo == null)
			{
				throw new System.NullReferenceException("key not selected");
			}
			// Reading the file again makes signing fail with IOException if the keystore on disk
			// now has a different key_id under the same alias.
			KeyStore tempKs = readKeystore(keystoreFullPath, ksPass);
			KeyInfo tempInfo = tempKs.getKeyInfo(keyInfo.key_alias);
			if (tempInfo.key_id != keyInfo.key_id)
			{
				throw new System.IO.IOException("not contains current private key");
			}


			digestEngine.update(data);
			byte[] digestData = digestEngine.doFinal();

			if (swapByteOrder)
			{
				//0 -> 31 1 -> 30 2 -> 29...
				Utils.swapByteOrder(digestData, 0, digestData, 0, digestData.Length,digestData.Length);
			}

			return this.signEngine.sign(digestData);
		}
		public void  getRandomBytes(byte[] bytes)
		{
			if (rndGenerator==null)
			{
				// The generator is created on first use and reused after that; the caller's array
				// is filled in place.
				rndGenerator = CryptoFactory.getInstance().getRndGenerator();
			}
			rndGenerator.nextBytes(bytes);
		}
		public  CryptoEngine copy()
		{
			CryptoEngine result = new CryptoEngine();
			if (keystoreFullPath != null)
			{
				// The copy rereads the file at keystoreFullPath, so in-memory changes that were
				// not saved, such as storeSelectedKey, are not carried over.
				result.loadKeystore(keystoreFullPath, ksPass);
				if (keyInfo != null)
				{
					result.selectPrivateKey(keyInfo.key_alias, keyPass);
				}
			}
			return result;
		}
		
		public byte[] getSharedKey(byte[] randomBytes)
		{
			if (keyInfo == null)
			{
				throw new System.NullReferenceException("key not selected");
			}

			KeyStore tempKs = readKeystore(keystoreFullPath, ksPass);
			KeyInfo tempInfo = tempKs.getKeyInfo(keyInfo.key_alias);
			if (tempInfo.key_id != keyInfo.key_id)
			{
				throw new System.IO.IOException("not contains current private key");
			}
			PrivateKey privateKey = tempKs.getKey(tempInfo.key_alias, keyPass);


			// A fresh digest engine keeps this hash apart from the one sign reuses. The result is
			// the hash of randomBytes followed by the encoded private key.
			Digest digest = CryptoFactory.getInstance().getDigestEngine();
			digest.init(new byte[32]);
			
			digest.update(randomBytes);
			digest.update(privateKey.GetEncoded());
			return digest.doFinal();
		}
	}
}
