/*
 * Holds connection settings merged from two properties files in the base directory. The first
 * file, connection.txt, is changed through setProperty and store; the second, public_gsl, is only
 * read. Lookups check the connection table first and then the gsl table. A watcher on
 * connection.txt reloads both files and raises Changed. loadIbank2RU takes a per-system XML
 * config, from a cached local copy or from the server, caches it, and spreads its values across
 * the two tables.
 */
using System;
using System.Collections;
using System.IO;
using Garrevik.Handy.IO;
using System.Runtime.CompilerServices;
using Garrevik.Handy.Threading;
using System.Net;
using System.Text;
using HttpWebRequest = System.Net.HttpWebRequest;
using HttpWebResponse = System.Net.HttpWebResponse;
using FileSystemWatcher = Garrevik.Handy.IO.FileSystemWatcher;
using FileSystemEventHandler = Garrevik.Handy.IO.FileSystemEventHandler;
using FileSystemEventArgs = Garrevik.Handy.IO.FileSystemEventArgs;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Util
{
	public class ConnectionProperties
	{
		private const string PROPERTIES_FILE_NAME = "connection.txt";

		private const string GSL_FILE_NAME = "public_gsl";

		private const string URL = "https://www.bank-config.example/banks/";

		private Hashtable connectionProps;

		private Hashtable gslProps;

		private string connectionPropsFilePath;

		private string gslPropsFilePath;

		/// <summary>
		/// This is the same singleton that Instance returns, created lazily on first access.
		/// </summary>
		public static ConnectionProperties properties;

		private FileSystemWatcher watcher;

		private string baseDir;

		public event EventHandler Changed;

		public static ConnectionProperties Instance
		{
			get
			{
				if (properties == null)
				{
					properties = new ConnectionProperties();
					properties.load();
				}
				return properties;
			}
		}

		/// <summary>
		/// The field initializer runs before the constructor. The mutex is named after
		/// connection.txt.
		/// </summary>
		private MutexEx mutex = new MutexEx(false, PROPERTIES_FILE_NAME);
		
		private ConnectionProperties()
		{
			baseDir=Config.GetBaseDir();
			this.connectionPropsFilePath = baseDir+ "\\"+PROPERTIES_FILE_NAME;
			this.gslPropsFilePath = baseDir + "\\" + GSL_FILE_NAME;
			connectionProps = new Hashtable();
			gslProps = new Hashtable();
			watcher=new FileSystemWatcher(baseDir , PROPERTIES_FILE_NAME);
			// Events stay off while the handler is attached and are switched on only afterwards.
			watcher.EnableRaisingEvents = false;
			watcher.Changed += new FileSystemEventHandler(watcher_Changed);
			watcher.EnableRaisingEvents = true;
		}

		public string getProperty(string key)
		{
			// The connection table wins: when "host" exists in both files, the connection.txt
			// value is returned.
			string value= (string)connectionProps[key];
			if (value ==null)
				value=(string) gslProps[key];
			return value;
		}
		/// <summary>
		/// Returns -1 for a missing or blank value. Int32.Parse accepts surrounding spaces, so "
		/// 443 " gives 443, but non-numeric text throws FormatException.
		/// </summary>
		public int getIntProperty(string key)
		{
			string value = getProperty(key);
			if (value != null && value.Trim().Length > 0)
			{
				return Int32.Parse(value);
			}
			return -1;
		}

		public void setProperty(string key, string value)
		{
			// A null value removes the key from the connection table only, so a gsl value under
			// that key still shows through getProperty.
			if (value == null)
			{
				if(connectionProps.ContainsKey(key))
					connectionProps.Remove(key);
				return;
			}
			// The compare uses the merged lookup, so a value equal to the gsl value is not copied
			// into the connection table.
			string old = getProperty(key);
			if (old == null || !old.Equals(value))
			{
				connectionProps[key] = value;
			}
		}

		public void load()
		{
			try
			{
				mutex.WaitOne(10, false);
				// Both tables are replaced. A missing file yields an empty table.
				connectionProps = load(connectionPropsFilePath);
				gslProps=load(gslPropsFilePath);
				mutex.ReleaseMutex();
			}
			catch (Exception e)
			{
				Logger.Error("ConnectionProperties.load()", e);
			}
		}
		private Hashtable load(string path)
		{
			Hashtable props;
			if (File.Exists(path))
			{
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					props = Properties.Load(stream);
				}
			}
			else
			{
				return new Hashtable();
			}
			return props;
		}

		/// <summary>
		/// Writes only the connection table. gsl values and RSA keys from loadIbank2RU are never
		/// written here.
		/// </summary>
		public void store()
		{
			try
			{
				mutex.WaitOne(10, false);
				using (FileStream stream = new FileStream(connectionPropsFilePath, FileMode.Create, FileAccess.Write))
				{
					Properties.Save(connectionProps, stream);
				}

				mutex.ReleaseMutex();
			}
			catch (Exception e)
			{
				Logger.Error("ConnectionProperties.store()", e );
			}
		}

		public bool hasLocal()
		{
			return File.Exists(gslPropsFilePath);
		}

		/// <summary>
		/// Changes memory only. Keys starting with "RSA" go to the gsl table and all other keys go
		/// to the connection table.
		/// </summary>
		public void loadIbank2RU(int systemId)
		{
			Ibank2RUProperties ibank2Config = new Ibank2RUProperties(systemId, baseDir);
			Hashtable props = ibank2Config.load();
			foreach (string key in props.Keys)
			{
				string value = (string)props[key];
				if (key.StartsWith("RSA"))
				{
					gslProps[key] = value;
				}
				else
				{
					connectionProps[key] = value;
				}
			}
		}

		/// <summary>
		/// The gsl table is copied last, so on a shared key the gsl value wins here, which is the
		/// opposite of getProperty.
		/// </summary>
		public Hashtable getAll()
		{
			Hashtable all = new Hashtable();
			foreach (string key in connectionProps.Keys)
			{
				string value = (string)connectionProps[key];
				all[key] = value;
			}
			foreach (string key in gslProps.Keys)
			{
				string value = (string)gslProps[key];
				all[key] = value;
			}
			return all;
		}

		/// <summary>
		/// Reloads both files before notifying, so Changed handlers read the fresh values.
		/// </summary>
		private void watcher_Changed(object sender, FileSystemEventArgs e)
		{
			load();
			if (Changed != null)
			{
				Changed.Invoke(this, EventArgs.Empty);
			}
		}

		private class Ibank2RUProperties
		{
			private int systemId;
			private string baseDir;
			public Ibank2RUProperties(int systemId, string baseDir)
			{
				this.systemId = systemId;
				this.baseDir = baseDir;
			}
			/// <summary>
			/// Tries the local cache first and the server only when the cache is missing. Whatever
			/// was found is rewritten to the cache, and four nodes are copied into the result
			/// table. When no XML is found, the result is empty.
			/// </summary>
			public Hashtable load()
			{
				Hashtable props = new Hashtable();
				XMLElement xml = loadConfigFromLocal();
				if (xml == null)
				{
					xml = loadConfigFromServer();
				}
				if (xml != null)
				{
					storeConfigLocal(xml);
					props["host"] = xml.getSingleNode("Host").getContent();
					props["port"] = xml.getSingleNode("Port").getContent();
					props["RSAPublicExponent"] = xml.getSingleNode("RSAPublicExponent").getContent();
					props["RSAModulus"] = xml.getSingleNode("RSAModulus").getContent();
				}
				return props;
			}
			private XMLElement loadConfigFromLocal()
			{
				// For systemId 42 this is "<baseDir>\42-config.xml".
				string configFileName = baseDir + "\\" + systemId + "-config.xml";
				if (File.Exists(configFileName))
				{
					using (StreamReader reader = new StreamReader(
							new FileStream(configFileName, FileMode.Open),
							Encoding.GetEncoding(1251),
							false))
					{
						XMLElement xml = new XMLElement();
						xml.parseFromReader(reader);
						return xml;
					}
				}
				else
				{
					return null;
				}
			}
			/// <summary>
			/// Network and parse errors are not caught here, so they reach the caller of
			/// loadIbank2RU. The request times out after 60 seconds.
			/// </summary>
			private XMLElement loadConfigFromServer()
			{
				string url = URL + systemId + "-config.xml";
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.ContentType = "application/x-www-form-urlencoded";
				request.Timeout = 60000;
				request.Headers.Add("Cookie", "");
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				try
				{
					// Reads the response with StreamReader's default UTF-8 decoding, while the
					// cache is written and read as code page 1251.
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						XMLElement xml = new XMLElement();
						xml.parseFromReader(reader);
						return xml;
					}
				}
				finally
				{
					response.Close();
				}
			}
			private void storeConfigLocal(XMLElement xml)
			{
				string configFileName = baseDir + "\\" + systemId + "-config.xml";
				using (StreamWriter writer = new StreamWriter(
						new FileStream(configFileName, FileMode.Create),
						Encoding.GetEncoding(1251)))
				{
					xml.write(writer);
				}
			}
		}

	}
}
