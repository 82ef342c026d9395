/*
 * Holds one stored private key with its description, and turns it into and out of an XML Entry
 * element. toXML writes the entry's attributes and its System, Crypto and Key children, and hands
 * the algorithm parameters to a format object chosen by their wrapper type. parseFrom reads the
 * same layout back, choosing the format by trying each kind on the algorithm element in turn.
 * KeyStore makes records in setKey and parseKeyStore and keys them by alias, and KeyInfo is the
 * plain description carried by each record.
 */
using System;
using System.Collections;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Security
{
	internal class KeyRecord
	{
		/// <summary>
		/// The record keeps the KeyInfo and key array it is given; KeyStore passes a copy of the
		/// caller's KeyInfo, so later edits by the caller do not reach it.
		/// </summary>
		private KeyInfo keyInfo;
		private byte[] cryptedKey;
		private DateTime created;
		private AlgParamSpec algParams;
		/// <summary>
		/// New records carry VER_2_0_6. parseFrom overwrites this from the version attribute, and
		/// when the attribute is missing it uses VER_2_0_1, which KeyStore.getKey refuses.
		/// </summary>
		private int version = KeyStore.VER_2_0_6;
		/// <summary>
		/// Used only by parseFrom, which fills every field itself.
		/// </summary>
		private KeyRecord()
		{
		}
		/// <summary>
		/// cryptedKey is already encrypted (KeyStore.setKey encrypts it), and the creation time is
		/// taken from the local clock.
		/// </summary>
		public KeyRecord(KeyInfo keyInfo, byte[] cryptedKey, AlgParamSpec algParams)
		{
			this.keyInfo = keyInfo;
			this.cryptedKey = cryptedKey;
			this.algParams = algParams;
			this.created = DateTime.Now;
		}
		public  KeyInfo getKeyInfo()
		{
			return keyInfo;
		}
		public  byte[] getKey()
		{
			return cryptedKey;
		}
		public AlgParamSpec getKeyParam()
		{
			return algParams;
		}
		public  int getVersion()
		{
			return version;
		}
		public  XMLElement toXML()
		{
			XMLElement entry = new XMLElement(true);

			entry.setName("Entry");
			entry.setIntAttribute("version", version);
			entry.setAttribute("alias", keyInfo.key_alias);
			// Kept to the minute. parseFrom reads this text back with the same pattern, so if one
			// side changes, stores written by the other no longer load.
			entry.setAttribute("created", created.ToString("dd.MM.yyyy HH:mm"));

			XMLElement system = new XMLElement(true);
			system.setName("System");
			system.setIntAttribute("id", keyInfo.system_id);
			system.setAttribute("name", keyInfo.system_name);
			entry.addChild(system);

			XMLElement crypto = new XMLElement(true);
			crypto.setName("Crypto");
			crypto.setAttribute("type", keyInfo.crypto_type);
			entry.addChild(crypto);

			XMLElement key = new XMLElement(true);
			key.setName("Key");
			key.setAttribute("id", keyInfo.key_id);
			// Hex text of the encrypted bytes, which parseFrom turns back with Utils.hexToBytes.
			key.setAttribute("encoded", Utils.bytesToHex(cryptedKey));
			
			// Throws SystemException unless algParams is one of the two GOST 34.10 wrappers, so
			// toXML fails for any other parameter type.
			XMLElement algorithm = AlgParamsFormat.getInstance(algParams).format();
			key.addChild(algorithm);

			entry.addChild(key);
			return entry;
		}
		public static KeyRecord parseFrom(XMLElement xml)
		{
			KeyRecord record = new KeyRecord();
			// An entry without a version attribute counts as VER_2_0_1.
			record.version = xml.getIntAttribute("version", KeyStore.VER_2_0_1);
			KeyInfo info = new KeyInfo();
			record.keyInfo = info;
			info.key_alias = xml.getStringAttribute("alias");

			// The "F" specifier below uses FullDateTimePattern, set here to the exact pattern
			// toXML writes, so only that form of text parses; any other form throws
			// FormatException.
			System.Globalization.DateTimeFormatInfo provider = new System.Globalization.DateTimeFormatInfo();
			provider.FullDateTimePattern="dd.MM.yyyy HH:mm";

			record.created = System.DateTime.ParseExact(xml.getStringAttribute("created"), "F", provider);

			// An entry needs System and Key elements; only Crypto may be absent.
			XMLElement sys = xml.getSingleNode("System");
			// A missing id reads as "-1", and an id that is not a number also ends up as -1
			// through the catch below.
			String systemId = sys.getStringAttribute("id", "-1");
			try
			{
				info.system_id = System.Convert.ToInt32(systemId);
			}
			catch (System.FormatException e)
			{
				info.system_id = - 1;
			}
			info.system_name = sys.getStringAttribute("name", "");

			String cryptoType;
			// An entry without a Crypto element gets the crypto type "std".
			var cryptoXml = xml.getSingleNode("Crypto");
			if (cryptoXml != null)
			{
				cryptoType = cryptoXml.getStringAttribute("type");
			}
			else
			{
				//for compatible
				cryptoType = "std";
			}
			record.keyInfo.crypto_type = cryptoType;

			XMLElement key = xml.getSingleNode("Key");
			record.keyInfo.key_id = key.getStringAttribute("id");
			record.cryptedKey = Utils.hexToBytes(key.getStringAttribute("encoded"));

			// The algorithm element is read from inside Key, which is where toXML puts it.
			XMLElement alg = key.getSingleNode("algorithm");
			record.algParams = AlgParamsFormat.getInstance(alg).parse();

			return record;
		}
		/// <summary>	
		/// Интерфейс определяет контракт для парсинга и форматирования параметров алгоритма.
		/// </summary>
		private abstract class AlgParamsFormat
		{
			/// <summary>
			/// Each constructor sets one of these two. parse fills cryptoParams from xml, and
			/// format fills xml from cryptoParams. Each then returns its cached value on later
			/// calls, so calling format twice on one instance gives the same element object.
			/// </summary>
			protected internal AlgParamSpec cryptoParams;
			protected internal  XMLElement xml;
			public  abstract AlgParamSpec parse();
			public  abstract XMLElement format();
			protected internal AlgParamsFormat(AlgParamSpec algParams)
			{
				cryptoParams = algParams;
			}
			protected internal AlgParamsFormat(XMLElement xml)
			{
				// Rejects, with ArgumentException, any element not named algorithm. The subclass
				// constructors add a check of the name attribute, and getInstance(XMLElement)
				// takes that exception to mean the element does not belong to this format.
				if (!"algorithm".Equals(xml.getName()))
				{
					throw new System.ArgumentException("" + xml);
				}
				this.xml = xml;
			}

			/// <summary> 
			/// Возвращает соответсвующий шаблон разбора и формирования параметров<br/>
			/// </summary>
			/// <param name="aps">параметры для которых необходим шаблон</param> 
			/// <returns> Шаблон для данных параметров </returns>
			public static AlgParamsFormat getInstance(AlgParamSpec aps)
			{
				// Chooses by the runtime wrapper type; the 34.10-94 wrapper is checked first.
				if (aps is GOST3410ParamsWrapper)
				{
					return new GOST3410ParamsFormat((GOST3410ParamsWrapper)aps);
				}
				if (aps is GOST3410ECParamsWrapper)
				{
					return new GOST3410ECParamsFormat((GOST3410ECParamsWrapper)aps);
				}
				throw new System.SystemException("unknown alg spec");
			}

			/// <summary> 
			/// Возвращает соответсвующий шаблон разбора и формирования параметров<br/>
			/// </summary>
			/// <param name="xml">XML-описание параметров алгоритма</param> 
			/// <returns> Шаблон для данного описания </returns>
			public static AlgParamsFormat getInstance(XMLElement xml)
			{
				// Tries the 34.10-94 format first, then the 2001 format. Each constructor throws
				// ArgumentException when the name attribute is not its own, so the first one that
				// accepts wins. An element that matches neither leads to ArgumentException
				// carrying the element.
				try
				{
					return new GOST3410ParamsFormat(xml);
				}
				catch (System.ArgumentException e)
				{
				}
				try
				{
					return new GOST3410ECParamsFormat(xml);
				}
				catch (System.ArgumentException e)
				{
				}
				throw new System.ArgumentException("" + xml);
			}
		}
		/// <summary>	Реализация интерфейса AlgParamsFormat для форматирования и разбора параметров по алгоритму ГОСТ 34.10 - 94.
		/// </summary>
		private class GOST3410ParamsFormat:AlgParamsFormat
		{
			public GOST3410ParamsFormat(GOST3410ParamsWrapper algParams):base(algParams)
			{
			}

			/// <summary> 
			/// Конструктор класса GOST3410ParamsFormat по XML-описанию<br/>
			/// </summary>
			/// <param name="xml">XML-описание параметров алгоритма</param>
			public GOST3410ParamsFormat(XMLElement xml):base(xml)
			{
				String algName = xml.getStringAttribute("name");
				// Accepts both the short name GOST and the full name, but format always writes the
				// full name.
				if (!"GOST".Equals(algName) && !"GOST R 34.10-94".Equals(algName))
				{
					throw new System.ArgumentException("" + xml);
				}
			}

			/// <summary> 
			/// Преобразует структуру XML, представленную XMLElement, в параметры алгоритма
			/// готовые к использованию в криптографичексих функциях<br/>
			/// </summary>
			/// <returns> Параметры алгоритма </returns>
			public override AlgParamSpec parse()
			{
				if (cryptoParams != null)
				{
					return cryptoParams;
				}
				// Reads the hex strings stored under P, Q and A in the table Utils.CollectParams
				// builds from the element, and converts each one to bytes.
				Hashtable ht = Utils.CollectParams(xml);
				byte[] p = Utils.hexToBytes((String) ht["P"]);
				byte[] q = Utils.hexToBytes((String) ht["Q"]);
				byte[] a = Utils.hexToBytes((String) ht["A"]);

				cryptoParams = new GOST3410ParamsWrapper(p,q,a);

				return cryptoParams;
			}

			/// <summary> 
			/// Формирует структуру XML, представляющую параметры алгоритма<br/>
			/// </summary>
			/// <returns> XML </returns>
			public override XMLElement format()
			{
				if (xml != null)
				{
					return xml;
				}
				// Built only when this instance was made from parameters; it is then kept in xml
				// for later calls.
				xml = new XMLElement(true);
				xml.setName("algorithm");
				xml.setAttribute("name", "GOST R 34.10-94");

				Garrevik.Security.Core.GOST3410Params ps = ((GOST3410ParamsWrapper)cryptoParams).GetParams();

				// Writes P, Q and A in that order, each one as a hex parameter child, and these
				// are the names parse looks up.
				xml.addChild(Utils.CreateParam("P", Utils.bytesToHex(ps.GetP())));
				xml.addChild(Utils.CreateParam("Q", Utils.bytesToHex(ps.GetQ())));
				xml.addChild(Utils.CreateParam("A", Utils.bytesToHex(ps.GetA())));
					
				return xml;
			}
		}
		/// <summary>	Реализация интерфейса AlgParamsFormat для форматирования и разбора параметров по алгоритму
		/// ГОСТ 34.10 - 2001.
		/// </summary>
		private class GOST3410ECParamsFormat:AlgParamsFormat
		{
			public GOST3410ECParamsFormat(GOST3410ECParamsWrapper algParams)
				: base(algParams)
			{
			}

			/// <summary> 
			/// Конструктор класса GOST3410ECParamsFormat по XML-описанию<br/>
			/// </summary>
			/// <param name="xml">XML-описание параметров алгоритма</param>
			public GOST3410ECParamsFormat(XMLElement xml)
				: base(xml)
			{
				String algName = xml.getStringAttribute("name");
				// For 2001, only the exact full name is accepted.
				if (!"GOST R 34.10-2001".Equals(algName))
				{
					throw new System.ArgumentException("" + xml);
				}
			}

			/// <summary> 
			/// Преобразует структуру XML, представленную XMLElement, в параметры алгоритма
			/// готовые к использованию в криптографичексих функциях<br/>
			/// </summary>
			/// <returns> Параметры алгоритма </returns>
			public override AlgParamSpec parse()
			{
				if (cryptoParams != null)
				{
					return cryptoParams;
				}
				// Reads the six curve values P, A, B, Q, Px and Py, under the same names that
				// format writes.
				Hashtable ht = Utils.CollectParams(xml);
				byte[] p = Utils.hexToBytes((String) ht["P"]);
				byte[] a = Utils.hexToBytes((String) ht["A"]);
				byte[] b = Utils.hexToBytes((String) ht["B"]);
				byte[] q = Utils.hexToBytes((String) ht["Q"]);
				byte[] px = Utils.hexToBytes((String) ht["Px"]);
				byte[] py = Utils.hexToBytes((String) ht["Py"]);
				cryptoParams = new GOST3410ECParamsWrapper(p, a, b, q, px, py);

				return cryptoParams;
			}

			/// <summary> 
			/// Формирует структуру XML, представляющую параметры алгоритма<br/>
			/// </summary>
			/// <returns> XML </returns>
			public override XMLElement format()
			{
				if (xml != null)
				{
					return xml;
				}
				xml = new XMLElement(true);
				xml.setName("algorithm");
				xml.setAttribute("name", "GOST R 34.10-2001");

				Garrevik.Security.Core.GOST3410ECParams ecParams = ((GOST3410ECParamsWrapper)cryptoParams).Params;

				xml.addChild(Utils.CreateParam("P", Utils.bytesToHex(ecParams.GetP())));
				xml.addChild(Utils.CreateParam("A", Utils.bytesToHex(ecParams.GetA())));
				xml.addChild(Utils.CreateParam("B", Utils.bytesToHex(ecParams.GetB())));
				xml.addChild(Utils.CreateParam("Q", Utils.bytesToHex(ecParams.GetQ())));
				xml.addChild(Utils.CreateParam("Px", Utils.bytesToHex(ecParams.GetPx())));
				xml.addChild(Utils.CreateParam("Py",Utils.bytesToHex(ecParams.GetPy())));

				return xml;
			}
		}
	}

	/// <summary>	Класс, представляющий информацию о ключе. </summary>
	public class KeyInfo
	{
		/// <summary>
		/// -1 means that no system id is known; parseFrom also uses it when the id is missing or is
		/// not a number.
		/// </summary>
		public int system_id = - 1;
		public System.String system_name = null;
		public System.String key_id = null;
		public System.String key_alias = null;
		public System.String crypto_type = null;
		public KeyInfo()
		{
		}
		/// <summary>
		/// A field-by-field copy. Every field is an int or a string, so the copy shares nothing
		/// changeable with the original.
		/// </summary>
		public KeyInfo copy()
		{
			KeyInfo result = new KeyInfo();
			result.system_id = this.system_id;
			result.system_name = this.system_name;
			result.key_id = this.key_id;
			result.key_alias = this.key_alias;
			result.crypto_type = this.crypto_type;
			return result;
		}
	}
}
