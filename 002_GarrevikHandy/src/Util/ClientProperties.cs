/*
 * Keeps one shared table of string settings that is saved to a single encrypted file in the
 * application base directory. The first read of Instance creates the object and loads the file.
 * Callers change values with setProperty, which touches only memory, and then call store to write
 * the file and raise Changed. File reads and writes wait on a MutexEx named after the file, and
 * every byte passes through an OFB cipher whose key is derived from the device ID.
 */
using System;
using System.IO;
using System.Collections;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Threading;
using System.Runtime.CompilerServices;
namespace Garrevik.Handy.Util
{

	public class ClientProperties
	{

		/// <summary>
		/// Serves both as the file name and as the name of the MutexEx.
		/// </summary>
		private string PROPERTIES_FILE_NAME = ".iBank2";

		private Hashtable props;

		private string propsFilePath;

		private MutexEx mutex;

		private static ClientProperties properties;

		public event EventHandler Changed;

		/// <summary>
		/// The first access builds the object and loads the file, so callers never see an unloaded
		/// table.
		/// </summary>
		public static ClientProperties Instance
		{
			get
			{
				if (properties == null)
				{
					properties = new ClientProperties();
					properties.load();
				}
				return properties;
			}
		}

		private ClientProperties()
		{
			this.propsFilePath= Config.GetBaseDir() + "\\" + PROPERTIES_FILE_NAME;
			this.props = new Hashtable();
			// Every ClientProperties uses this same mutex name, so they all wait on one shared
			// name.
			mutex = new MutexEx(false,PROPERTIES_FILE_NAME);
		}

		/// <summary>
		/// If the file is missing, props keeps its current contents. Any read or decode error is
		/// logged and also leaves props unchanged.
		/// </summary>
		public void load()
		{
			if (File.Exists(propsFilePath))
			{
				try
				{
					mutex.WaitOne(10, false);
					using (FileStream stream = new FileStream(propsFilePath, FileMode.Open, FileAccess.Read))
					{
						byte[] buffer = new byte[1024];
						MemoryStream content = new MemoryStream(1024);
						int len = 0;
						// Reads the whole file in 1 KB chunks before decoding, because decode
						// needs the complete ciphertext.
						while ((len = stream.Read(buffer, 0, 1024)) > 0)
						{
							content.Write(buffer, 0, len);
						}
						// Replaces the whole table, so keys set earlier with setProperty and not
						// yet stored are lost.
						props = decode(content.ToArray());
					}
					mutex.ReleaseMutex();
				}
				catch (Exception e)
				{
					Logger.Error("ClientProperties.load()", e);
				}
			}
		}

		/// <summary>
		/// FileMode.Create truncates the file before the new contents are written. Changed fires
		/// only after the write and the mutex release succeed.
		/// </summary>
		public void store()
		{
			try
			{
				mutex.WaitOne(10, false);
				using (FileStream stream = new FileStream(propsFilePath, FileMode.Create, FileAccess.Write))
				{
					byte[] encoded = encode(props);
					stream.Write(encoded, 0, encoded.Length);
					stream.Flush();
				}
				mutex.ReleaseMutex();
				if (Changed != null)
				{
					Changed.Invoke(this, EventArgs.Empty);
				}
			}
			catch (Exception e)
			{
				Logger.Error("ClientProperties.store()", e);
			}
		}

		/// <summary>
		/// Takes no mutex and raises no Changed event.
		/// </summary>
		public void delete()
		{
			props.Clear();
			File.Delete(propsFilePath);
		}

		public string getProperty(string key)
		{
			return getProperty(key, null);
		}

		/// <summary>
		/// A missing key, or a key stored with a null value, returns defaultValue.
		/// </summary>
		public string getProperty(string key, string defaultValue)
		{
			string result = (string)props[key];
			if (result == null)
				return defaultValue;
			else
				return result;
		}

		public void setProperty(string key, string value)
		{
			string old = getProperty(key);
			// Skips the write when the value is already equal.
			if (old == null || !old.Equals(value))
			{
				props[key] = value;
			}
		}

		private static readonly byte[] KEY =
			{
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};

		/// <summary>
		/// Hashes the device ID bytes, when one is available, followed by KEY. A file written with
		/// one device ID therefore decodes only with that same ID.
		/// </summary>
		private byte[] getCryptoKey()
		{
			Digest digest = CryptoFactory.getInstance().getDigestEngine();
			digest.init(new byte[32]);
			string deviceID = getDeviceID();
			if (deviceID != null && deviceID.Length > 0)
				digest.update(Utils.GetBytes(deviceID));
			digest.update(KEY);
			return digest.doFinal();
		}

		private string getDeviceID()
		{
			try
			{
				// Any exception turns into null, and getCryptoKey then hashes KEY alone.
				return DeviceInfo.GetDeviceID();
			}
			catch
			{
				return null;
			}
		}

		private byte[] encode(Hashtable props)
		{
			Cipher cipher = CryptoFactory.getInstance().getCipherOFB();
			// The same key and IV are used on every call, and decode relies on this to reverse the
			// encryption.
			cipher.init(Cipher.ENCRYPT_MODE, getCryptoKey(), new byte[8]);
			MemoryStream outputStream = new MemoryStream();
			Properties.Save(props,outputStream);			
			return cipher.crypt(outputStream.ToArray());
		}

		private Hashtable decode(byte[] encoded)
		{
			Cipher cipher = CryptoFactory.getInstance().getCipherOFB();
			cipher.init(Cipher.DECRYPT_MODE, getCryptoKey(), new byte[8]);
			byte[] decoded = cipher.crypt(encoded);
			MemoryStream stream = new MemoryStream(decoded);
			return Properties.Load(stream);
		}
	}
}
