/*
 * The bank stand-in's work behind the client's requests after login (part of the stand-in, see
 * BankServer.cs): the client profile (client.xml, content type xml), documents stored as they
 * arrive in data/docs (ID.doc as served, ID.hist its history, ID.receipt its attachment), listed
 * back (list), one document (document, with signers and its attachment descriptor), its state
 * (raw-doc), its history (ref-list), its attachment (doc/attach), the bank's notice (text/plain),
 * and sending (multi-response): the signature over the document's encoded form (name=value lines of
 * its not excluded fields, UTF-16BE, as 002 Document/Content.getEncoded) is checked with the key
 * registered for LOGIN, after the one-time password asked by code 9 (OTPT V, ESID) and written to
 * the log as the SMS stand-in.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace BankServer
{
	public static class BankWork
	{
		static readonly Encoding cp = Encoding.GetEncoding(1251);
		static readonly Hashtable otps = Hashtable.Synchronized(new Hashtable());
		static readonly Random rnd = new Random();
		static readonly object docLock = new object();

		public static Response answer(string id, Request r, string dataDir, string tag)
		{
			string docs = Path.Combine(dataDir, "docs");
			Directory.CreateDirectory(docs);
			string rid = r.get("RID"), file = rid == null ? null : Path.Combine(docs, rid);
			if (rid != null && (rid.Length == 0 || rid.IndexOfAny(new char[] { '/', '\\', '.' }) >= 0 || !File.Exists(file + ".doc")))
				return new Response(4, "Документ " + rid + " не найден", null, null);
			switch (id)
			{
				case "GET_CLIENT_INFO":
					return new Response(0, "", "xml", Utils.toEntityText(File.ReadAllBytes(Path.Combine(dataDir, "client.xml"))));
				case "GET_NOTICE":
					return new Response(0, "", "text/plain", cp.GetBytes("Банк работает с 9:00 до 18:00. Документов у банка: " + Directory.GetFiles(docs, "*.doc").Length));
				case "DOC_LIST":
				{
					StringBuilder sb = new StringBuilder();
					string[] all = Directory.GetFiles(docs, "*.doc");
					Array.Sort(all, (a, b) => int.Parse(Path.GetFileNameWithoutExtension(a)).CompareTo(int.Parse(Path.GetFileNameWithoutExtension(b))));
					sb.Append("CT=list\nCOUNT=" + all.Length + "\n\n");
					foreach (string f in all)
					{
						Hashtable h = block(File.ReadAllText(f, cp), 0);
						sb.Append("ID=" + h["ID"] + "\nCT=" + h["CT"] + "\nST=" + h["ST"] + "\nM=" + h["M"] + "\n\n");
					}
					return new Response(0, "", "list", cp.GetBytes(sb.ToString()));
				}
				case "GET_DOCUMENT":
					return new Response(0, "", "document", File.ReadAllBytes(file + ".doc"));
				case "DOC_STATE":
				{
					Hashtable h = block(File.ReadAllText(file + ".doc", cp), 0);
					return new Response(0, "", "raw-doc", cp.GetBytes("ID=" + h["ID"] + "\nST=" + h["ST"] + "\nM=" + h["M"] + "\n\n"));
				}
				case "DOC_HISTORY":
					return new Response(0, "", "ref-list", cp.GetBytes("ID=" + rid + "\n\n" + File.ReadAllText(file + ".hist", cp) + "\n"));
				case "GET_ATTACH":
					return new Response(0, "", "doc/attach", File.ReadAllBytes(file + ".receipt"));
				case "SEND_DOCUMENT":
					return send(r, dataDir, docs, tag);
			}
			return new Response(4, "Служба " + id + " не поддерживается", null, null);
		}

		/// <summary>Asks for a one-time password (code 9) until the request carries the right one for its ESID.</summary>
		static Response send(Request r, string dataDir, string docs, string tag)
		{
			string esid = r.get("ESID"), otp = r.get("OTP");
			if (otp == null)
			{
				esid = Guid.NewGuid().ToString("N");
				string pass;
				lock (rnd)
					pass = rnd.Next(100000, 1000000).ToString();
				otps[esid] = pass;
				Log.info(tag + "SMS to the client: one-time password " + pass + " (session " + esid + ")");
				Response ask = new Response(9, "Требуется одноразовый пароль", null, null);
				ask.fields["OTPT"] = "V";
				ask.fields["ESID"] = esid;
				return ask;
			}
			string expected = esid == null ? null : (string) otps[esid];
			otps.Remove(esid ?? "");
			if (expected == null || expected != otp.Trim())
			{
				Log.info(tag + "wrong one-time password " + otp + " for session " + esid);
				return new Response(1, "Неверный одноразовый пароль", null, null);
			}
			string text = cp.GetString(gunzip(r.body));
			Hashtable head = block(text, 0);
			int at = text.IndexOf("\n\n") + 2;
			Hashtable content = block(text, at);
			string ct = (string) head["CT"], login = r.get("LOGIN"), sig = r.get("SIGN");
			string schema = ct == null || !ct.StartsWith("doc/") || ct.IndexOfAny(new char[] { '.', '\\' }) >= 0 ? null
				: Path.Combine(Path.Combine(Path.Combine(dataDir, "entities"), ct.Substring(4)), ct + ".xml");
			if (schema == null || !File.Exists(schema))
				return multi(1, "Неизвестный тип документа " + ct, null);
			if (sig == null || !Signature.verify(Props.load(Path.Combine(Path.Combine(dataDir, "keys"), login + ".properties")),
				encoded(schema, content), Utils.fromHex(sig)))
			{
				Log.info(tag + "document signature does not verify");
				return multi(1, "Подпись документа неверна", null);
			}
			string now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), name;
			XmlDocument client = new XmlDocument();
			client.Load(Path.Combine(dataDir, "client.xml"));
			name = client.DocumentElement.GetAttribute("name");
			string signs = "g=1\no=" + name + "\nt=" + now + "\ni=" + login + "\n\n#";
			int id;
			lock (docLock)
			{
				for (id = 1; File.Exists(Path.Combine(docs, id + ".doc")); id++) ;
				string body = text.Substring(at);
				body = body.Substring(0, body.IndexOf("\n\n") + 2);
				File.WriteAllText(Path.Combine(docs, id + ".doc"), "CT=" + ct + "\nID=" + id + "\nV=1\nST=3\nM=Принят банком\nSIGNS=" + esc(signs)
					+ "\nC=\n\n" + body + "CT=doc/attach\n\nNAME=receipt.txt\nDESC=Квитанция\n\n\n", cp);
				File.WriteAllText(Path.Combine(docs, id + ".hist"), "ST=1\nT=" + now + "\nM=Создан\n\nST=2\nT=" + now + "\nM=Подписан " + esc(name)
					+ "\n\nST=3\nT=" + now + "\nM=Принят банком\n\n", cp);
				File.WriteAllText(Path.Combine(docs, id + ".receipt"), "Квитанция: документ " + id + " (" + ct + ") принят банком " + now + "\n", cp);
			}
			Log.info(tag + "document " + id + " of type " + ct + " stored, signed by " + login);
			return multi(0, "", "ID=" + id + "\nST=3\nM=Принят банком\nSGS=" + esc(signs) + "\n");
		}

		static Response multi(int code, string msg, string result)
		{
			return new Response(0, "", "multi-response", cp.GetBytes("code=" + code + "\nmsg=" + esc(msg) + "\n\n" + (result ?? "") + "\n"));
		}

		/// <summary>The signed form: name=value lines of the schema's fields not excluded, in its order, UTF-16BE.</summary>
		static byte[] encoded(string schema, Hashtable byId)
		{
			XmlDocument x = new XmlDocument();
			x.Load(schema);
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode n in x.DocumentElement.ChildNodes)
			{
				XmlElement f = n as XmlElement;
				if (f != null && f.GetAttribute("EXCLUDE") != "1")
					sb.Append(f.GetAttribute("NAME")).Append('=').Append(byId[f.GetAttribute("ID")]).Append('\n');
			}
			return Encoding.BigEndianUnicode.GetBytes(sb.ToString());
		}

		/// <summary>The key=value block starting at <paramref name="at"/>, up to an empty line; \n and \\ unescaped.</summary>
		static Hashtable block(string text, int at)
		{
			Hashtable h = new Hashtable();
			foreach (string line in text.Substring(at).Split('\n'))
			{
				if (line.Length == 0)
					break;
				int i = line.IndexOf('=');
				if (i > 0)
					h[line.Substring(0, i)] = line.Substring(i + 1).Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\u0001", "\\");
			}
			return h;
		}

		static string esc(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\n", "\\n");
		}

		static byte[] gunzip(byte[] b)
		{
			if (b.Length < 2 || b[0] != 0x1f || b[1] != 0x8b)
				return b;
			MemoryStream m = new MemoryStream();
			using (GZipStream z = new GZipStream(new MemoryStream(b), CompressionMode.Decompress))
				z.CopyTo(m);
			return m.ToArray();
		}
	}
}
