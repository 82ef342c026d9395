/*
 * Caches server responses on disk, keyed by a digest of the request. getInstance creates the
 * single manager lazily and, on every call, reapplies the cache path, size limit and compression
 * flag from ClientProperties to the shared CacheRepository. Add stores a response only when its
 * content type is in a fixed list. Add, Get and Remove all build the key through makeKey, so a
 * lookup finds a stored entry when the uid, server root and non-excluded parameters match. Every
 * repository access runs inside lock(repository).
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using Garrevik.Handy.Util;
using Garrevik.Handy.Core;
using Garrevik.Handy.Security.Gost;

namespace Garrevik.Handy.Service
{

	/// <summary> Утилита для работы с кэшем</summary>
	 
	public class CacheManager
	{
        private static CacheManager manager;

        public static CacheManager getInstance()
        {
            if (manager == null)
            {
                manager = new CacheManager();
            }

            ClientProperties props = ClientProperties.Instance;

            // CACHE_SIZE is in megabytes and goes to MaxSizeMB; a value that is not a number makes
            // Convert.ToInt32 throw.
            String path = props.getProperty("CACHE_PATH");
            String size = props.getProperty("CACHE_SIZE");

            bool compress = ("1".Equals(props.getProperty("CACHE_COMPRESS")));


            if (path == null || path.Trim().Length == 0)
            {
                path = Config.GetBaseDir() + "\\cache";
            }

            // NOT_SIZE means no limit; the repository turns it into Int64.MaxValue bytes.
            int maxSize = CacheRepository.NOT_SIZE;

            if (size != null && size.Trim().Length > 0)
            {
                maxSize = Convert.ToInt32(size);
            }

            // Path must be set before MaxSizeMB, because setting Path to a new directory replaces
            // the index object that the size limit is stored on.
            manager.repository.Path = path;
            manager.repository.MaxSizeMB = maxSize;
            manager.repository.Compress = compress;

            return manager;
        }

        private CacheManager()
        {
            // Only responses whose ContentType equals one of these strings exactly are cached.
            CONTENTS_TO_CACHE = new String[] { "xml", "raw-doc", "list", "document", "multi-response", "entity" };
            repository = new CacheRepository();


            // These lists map a request uid to the parameter names that makeKey leaves out, so
            // requests differing only in those dates share one entry; names are matched
            // case-sensitively, which is why each uid lists its own spelling.
            excludedFields = new Hashtable();
            excludedFields.Add("DOC_LIST",
                new ArrayList(new String[] { "BDate", "EDate" }));
            excludedFields.Add("CREATE_VIP",
                new ArrayList(new String[] { "bDate", "eDate" }));
            excludedFields.Add("CREATE_CARDS_VIP",
                new ArrayList(new String[] { "Bdate", "Edate" }));

        }

		#region Own Code

		public void Add(Request request, Response response)
		{
			for (int i = 0; i < CONTENTS_TO_CACHE.Length; i++)
			{
				if (CONTENTS_TO_CACHE[i].Equals(response.ContentType))
				{
					addToCache(makeKey(request), response);
					return;
				}
			}
		}

		public Response Get(Request request)
		{
			String key = makeKey(request);
			// The check and the read share one lock, so a concurrent Remove or Clear cannot run
			// between them.
			lock (repository)
			{
				if (repository.ContainsKey(key))
				{
					return repository.Get(key);
				}
			}
			// Null means a miss, which includes an entry whose file could not be read back.
			return null;
		}

		public void Clear()
		{
			lock (repository)
			{
				repository.Clear();
			}
		}

		public void Remove(Request request)
		{
			String key = makeKey(request);
			lock (repository)
			{
				if (repository.ContainsKey(key))
					repository.Remove(key);
			}
		}


		#endregion

		#region Implementation

		private void addToCache(String key, Response response)
		{
			lock (repository)
			{
				repository.Put(key, response);
			}
		}

		/// <summary>
		/// Builds "uid#serverRoot{a=1,b=2,}#", digests it and returns the hex digest. For example,
		/// uid DOC_LIST with parameters Z=1, BDate=x and A=2 gives "DOC_LIST#root{A=2,Z=1,}#",
		/// because BDate is excluded.
		/// </summary>
		private String makeKey(Request request)
		{
			String serverRoot = IBTPClient.getInstance().ServerRoot;
			Digest md = CryptoFactory.getInstance().getDigestEngine();
			
			md.init(new byte[32]);

			String uid = request.uid;
			StringBuilder key = new StringBuilder(uid);

			key.Append("#");
			key.Append(serverRoot);

			Hashtable param = request.param;

			if (param != null)
			{
				ArrayList keys = new ArrayList();
				IDictionaryEnumerator reqKeys = param.GetEnumerator();
				while(reqKeys.MoveNext())
				{
					keys.Add(reqKeys.Key);
				}

				// Sorting makes the key independent of Hashtable enumeration order, so the same
				// parameters always yield the same digest.
				keys.Sort();

				key.Append("{");
				foreach(String name in keys)
				{
					if (!isExcluded(uid, name))
					{
						key.Append(name).Append("=").Append((String)param[name]);
						key.Append(",");
					}
				}
				key.Append("}#");
			}
			else
			{
				// With no parameter table the text is "uid#root#", which differs from an empty
				// table's "uid#root{}#".
				key.Append("#");
			}

			byte[] buf = Utils.charsToBytes(key.ToString().ToCharArray());
			md.update(buf);

			byte[] result = md.doFinal();

			// The hex string is also used by the repository as the file name.
			return Utils.bytesToHex(result);
		}

		#endregion

		#region Fields

		private CacheRepository repository;

		private readonly String[] CONTENTS_TO_CACHE;

		private Hashtable excludedFields;

		#endregion

		#region  Static Code

		private bool isExcluded(String uid,String field)
		{
			Object o = excludedFields[uid];
			if (o == null) {
				return false;
			}

			return ((ArrayList)o).Contains(field);
		}

		#endregion


	}

}
