/*
 * Stores each cached response as one encrypted file in a directory, with an LRUCache indexing the
 * files by name and holding the byte limit. Put serializes the response headers and data,
 * optionally gzip-compresses them, encrypts the result under a fresh random 32-byte secret, puts
 * that secret in front of the ciphertext and writes the file. Get reverses those steps. Path has
 * to be set first, since it creates the LRUCache that the other members use. The compression flag
 * is not stored in the file, so an entry can only be read with the setting it was written with.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using Garrevik.Handy.Core;
using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using ICSharpCode.SharpZipLib.GZip;

namespace Garrevik.Handy.Service
{

	/// <summary> Хранилище запросов/ответов</summary>
	 
	public class CacheRepository
	{
        /// <summary>
        /// Sentinel passed to MaxSizeMB to mean no size limit.
        /// </summary>
        public const int NOT_SIZE = -1;

        private bool compress = false;

        public bool Compress
        {
            set
            {
                compress = value;
            }
            get
            {
                return compress;
            }
        }

        public int MaxSizeMB
        {

            set
            {
                if (value == CacheRepository.NOT_SIZE)
                {
                    cache.MaxSize = Int64.MaxValue;
                }
                else
                {
                    // The long cast keeps large values from overflowing int; for example, 50 gives
                    // 52,428,800 bytes.
                    cache.MaxSize = ((long)value * 1024 * 1024);
                }
            }
            get
            {
                // With no limit set this returns Int64.MaxValue divided by one megabyte, not
                // NOT_SIZE.
                return (int)(cache.MaxSize / 1024 / 1024);
            }
        }

        public string Path
        {

            set
            {
                DirectoryInfo old = this.cacheDir;
                DirectoryInfo newPath = new DirectoryInfo(value);

                // Comparing full names lets repeated getInstance calls with the same directory
                // keep the existing index; a different directory gets a new index built from the
                // files already there.
                if (old == null || !old.FullName.Equals(newPath.FullName))
                {
                    this.cacheDir = newPath;

                    if (!cacheDir.Exists)
                    {
                        cacheDir.Create();
                    }
                    cache = new LRUCache(cacheDir.GetFiles());

                }
            }
            get
            {
                return this.cacheDir.FullName;
            }
        }

		public void Put(String key, Response resp)
		{
			String fileName = makeFileName(key);

			// A key already present reuses its FileInfo, so the file is overwritten in place.
			FileInfo file = cache.Get(fileName);
			if (file == null)
			{
				file = new FileInfo(cacheDir.FullName + "\\" + fileName);
			}

			using (MemoryStream bos = new MemoryStream())
			{
				if (compress) {
					// The gzip stream is disposed before bos.ToArray, so its trailer reaches bos;
					// ToArray still works on a closed MemoryStream.
					using ( GZipOutputStream gos = new GZipOutputStream(bos))
					{
						try {
							writeResponse(resp, gos);
						} catch (Exception) {
							// When serialization fails, nothing is written and any earlier file
							// for this key stays.
							return ;
						}
					}
					
				} else {
					try {
						writeResponse(resp, bos);
					} catch (Exception) {
						return ;
					}
				}


				byte[] buff = bos.ToArray();

	            // File layout is the 32-byte secret followed by the ciphertext.
	            byte[] crBytes = encode(buff);

	            // An entry larger than the whole cache limit is never written.
	            if (crBytes.Length <= cache.MaxSize)
	            {
	                using (FileStream fos = new FileStream(file.FullName, FileMode.Create))
	                {
	                    fos.Write(crBytes, 0, crBytes.Length);

	                }
	                cache.Put(file.Name, file);
	            }
			}

		}

		public Response Get(String key)
		{
			Response resp = null;

			String fileName = makeFileName(key);


			// Only files known to the index are found; other files in the directory are ignored.
			FileInfo file = cache.Get(fileName);
			if (file == null)
			{
				return null;
			}

			byte[] buff = null;

			using (FileStream fis = new FileStream(file.FullName, FileMode.Open)) 
			{
				buff = new byte[(int)fis.Length];
				fis.Read(buff, 0, (int)fis.Length);
			}

            byte[] decoded = decode(buff);
            
            using(MemoryStream bis = new MemoryStream(decoded))
            {
				
				
				if (compress) {
					using (GZipInputStream gis = new GZipInputStream(bis))
					{
						try {
							resp = readResponse(gis);
						} catch (Exception) {
							// A read failure returns null, which CacheManager.Get treats as a
							// miss.
							return null;
						}
					}
					
				} else {
					try {
                        resp = readResponse(bis);
					} catch (Exception) {
						return null;
					}
				}

			}

			return resp;
		}

		public bool ContainsKey(String key)
		{
			FileInfo file = cache.Get(makeFileName(key));
			if (file != null)
				return true;
			return false;
		}

		public void Clear()
		{
			cache.Clear();
		}

		public void Remove(String key)
		{
			cache.Remove(makeFileName(key));
		}

		#region Implementation

		private String makeFileName(String key)
		{
			return key + ".dat";
		}

		private void writeResponse(Response resp, Stream stream)
		{

			Hashtable headers = new Hashtable();

			// readResponse reads back these same four header names.
			headers["UID"] = resp.getUid();
			headers["TYPE"] = resp.ContentType;
			headers["CODE"] = resp.getResponseCode();
			headers["MSG"] = resp.getWarnMsg();

			// Write headers

			StreamWriter bw = new StreamWriter(stream, Encoding.GetEncoding(1251));
			// The headers are written as code page 1251 text, and the response data follows them
			// in the same stream.
			ContentUtils.writeTo(bw, headers);

			Object respData = resp.getData();

			ContentTypeFactory.objectToStream(respData, stream);

		}

		private Response readResponse(Stream stream)
		{

			Hashtable headers = ContentUtils.readContent(stream);

			String uid = (String)headers["UID"];
			String type = (String)headers["TYPE"];
			String code = (String)headers["CODE"];
			String msg = (String)headers["MSG"];

			Object respData = null;

			// Entity data is read from the raw stream; every other type goes through a code page
			// 1251 text reader.
			if (type == "entity") 
			{
				IEntityReader er = ContentTypeFactory.EntityReader;

				respData = er.read(stream);
				
			}
			else
			{
				StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(1251), false);
				respData = ContentTypeFactory.objectFromReader(type, sr);
			}

			return new Response(uid, respData, type, code, msg);
		}

        private byte[] decode(byte[] bytes)
        {
            CryptoFactory factory = CryptoFactory.getInstance();
            
            byte[] secret = new byte[32];
            // The first 32 bytes of the file are the secret that the shared key is derived from,
            // as written by encode.
            Array.Copy(bytes, 0, secret, 0, secret.Length);

            Garrevik.Handy.Security.CryptoEngine engine = Garrevik.Handy.Security.CryptoHelper.getEngine();
            
            byte[] sharedKey = engine.getSharedKey(secret);

            Cipher cipher = factory.getCipherCFB();

            cipher.init(Cipher.DECRYPT_MODE, sharedKey, new byte[8]);

            // The rest is ciphertext, which decrypts to plaintext of the same length.
            byte[] data = new byte[bytes.Length - secret.Length];
            Array.Copy(bytes, secret.Length, data, 0, data.Length);

            return cipher.crypt(data);
        }

        private byte[] encode(byte[] bytes)
        {
            CryptoFactory factory = CryptoFactory.getInstance();
            Garrevik.Handy.Security.CryptoEngine engine = Garrevik.Handy.Security.CryptoHelper.getEngine();

            byte[] secret = new byte[32];
            
            // A new random secret for each write gives each file its own key.
            engine.getRandomBytes(secret);
            byte[] sharedKey = engine.getSharedKey(secret);

            Cipher cipher = factory.getCipherCFB();

            cipher.init(Cipher.ENCRYPT_MODE, sharedKey, new byte[8]);

            byte[] data = cipher.crypt(bytes);

            byte[] result = new byte[secret.Length + data.Length];

            Array.Copy(secret, 0, result, 0, secret.Length);
            Array.Copy(data, 0, result, secret.Length, data.Length);

            return result;            
        }

		#endregion

		#region  Fields

        private DirectoryInfo cacheDir;
        /// <summary>
        /// Maps a file name to its FileInfo, enforces MaxSize and is rebuilt whenever Path changes.
        /// </summary>
        private LRUCache cache;

		
		#endregion

	}

}
