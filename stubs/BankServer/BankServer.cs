/*
 * Stand-in for the bank's server, which can't be had: a console program listening on loopback that
 * speaks GSL (Gsl.cs) and IBTP as the client's 002 src/Net and src/Service expect, and does the work
 * the client's requests need: the login check, the service list (GET_SERVICES), resources
 * (GET_RESOURCE entity/NAME, packed from a folder by EntityPacker.cs) and the bank's work behind
 * the other services of services.xml (BankWork.cs). It logs every step.
 *
 *   mono BankServer.exe [serve] [--port N] [--data DIR] [--client-dir DIR]
 *   mono BankServer.exe pack <entity folder> <out.res>
 *
 * DIR (default: data/ beside the exe) holds gsl_key.properties (the RSA key pair, made on first start
 * when missing), services.xml (the service list), keys/LOGIN.properties (the public key registered
 * for each client key serial number) and entities/NAME/ (entity sources). --port 0 takes a free port;
 * the port is printed as "listening on 127.0.0.1:N". --client-dir writes the client's public_gsl there, and
 * its connection.txt (host and port of this server) when it has none.
 *
 * IBTP request (IBTPRequestHeader): lines ended by '\n': encoding, service path, content length
 * (-1 without a body), then KEY:VALUE fields, an empty line, and the body. Response
 * (IBTPResponseHeader): encoding, code, message, KEY:VALUE fields, empty line, body until the
 * connection closes. One request per connection.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace BankServer
{
	public class Program
	{
		static string dataDir;
		static GslKey key;
		static int connections;
		/// <summary>Logged-in sessions: client key serial number (LOGIN) to its session password (PASS, hex).</summary>
		static Hashtable sessions = Hashtable.Synchronized(new Hashtable());

		public static int Main(string[] args)
		{
			try
			{
				if (args.Length > 0 && args[0] == "pack")
				{
					if (args.Length != 3)
						throw new ArgumentException("usage: BankServer.exe pack <entity folder> <out.res>");
					EntityPacker.packTo(args[1], args[2]);
					return 0;
				}
				int port = 7443;
				string clientDir = null;
				dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
				for (int i = args.Length > 0 && args[0] == "serve" ? 1 : 0; i < args.Length; i++)
				{
					if (args[i] == "--port") port = int.Parse(args[++i]);
					else if (args[i] == "--data") dataDir = args[++i];
					else if (args[i] == "--client-dir") clientDir = args[++i];
					else throw new ArgumentException("unknown argument " + args[i]);
				}
				serve(port, clientDir);
				return 0;
			}
			catch (Exception e)
			{
				Log.info("error: " + e.Message);
				return 1;
			}
		}

		static void serve(int port, string clientDir)
		{
			Log.info("bank server stand-in, data in " + Path.GetFullPath(dataDir));
			Directory.CreateDirectory(dataDir);
			key = GslKey.loadOrCreate(Path.Combine(dataDir, "gsl_key.properties"));
			Log.info("client settings (public_gsl):\n" + key.publicSettings().TrimEnd());
			if (clientDir != null)
			{
				Directory.CreateDirectory(clientDir);
				File.WriteAllText(Path.Combine(clientDir, "public_gsl"), key.publicSettings());
				Log.info("wrote " + Path.Combine(clientDir, "public_gsl"));
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Log.info("listening on 127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port);
			if (clientDir != null && !File.Exists(Path.Combine(clientDir, "connection.txt")))
				File.WriteAllText(Path.Combine(clientDir, "connection.txt"),
					"host=127.0.0.1\nport=" + ((IPEndPoint) listener.LocalEndpoint).Port + "\n");
			while (true)
			{
				TcpClient c = listener.AcceptTcpClient();
				int id = Interlocked.Increment(ref connections);
				Thread t = new Thread(() => handle(c, "[" + id + "] "));
				t.IsBackground = true;
				t.Start();
			}
		}

		static void handle(TcpClient client, string tag)
		{
			Log.info(tag + "connection from " + client.Client.RemoteEndPoint);
			try
			{
				client.ReceiveTimeout = 30000;
				GslStream s = GslStream.accept(client.GetStream(), key, tag);
				Request r = Request.read(s);
				Log.info(tag + "request " + r.service + ", fields: " + string.Join(", ", r.fieldNames()) + ", body " + r.body.Length + " bytes");
				Response resp = answer(r, tag);
				Log.info(tag + "response " + resp.code + " " + resp.message + (resp.body != null ? ", " + resp.body.Length + " bytes of " + resp.fields["CONTENT-TYPE"] : ""));
				resp.writeTo(s, "gzip".Equals(r.get("FORMAT")));
			}
			catch (Exception e)
			{
				Log.info(tag + "failed: " + e.Message);
			}
			finally
			{
				client.Close();
				Log.info(tag + "closed");
			}
		}

		static Response answer(Request r, string tag)
		{
			string service = r.service.Substring(r.service.LastIndexOf('/') + 1);
			Response denied = checkLogin(r, tag, service == "ServiceList");
			if (denied != null)
				return denied;
			if (service == "ServiceList")
				return new Response(0, "", "xml", Utils.toEntityText(File.ReadAllBytes(Path.Combine(dataDir, "services.xml"))));
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(dataDir, "services.xml"));
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if (e == null || !r.service.EndsWith("/" + e.GetAttribute("url-pattern").TrimStart('/')))
					continue;
				if (e.GetAttribute("id") == "GET_RESOURCE")
					return resource(r.get("RID"), tag);
				return BankWork.answer(e.GetAttribute("id"), r, dataDir, tag);
			}
			return new Response(4, "Неизвестная служба " + r.service, null, null);
		}

		/// <summary>
		/// With SIG, the session password PASS must be signed by the key registered for LOGIN, and
		/// opens the session; without it, PASS must be the open session's (else code 3, log on again).
		/// A request without LOGIN may only fetch the service list.
		/// </summary>
		static Response checkLogin(Request r, string tag, bool isPublic)
		{
			string login = r.get("LOGIN"), pass = r.get("PASS"), sig = r.get("SIG");
			if (login == null)
				return isPublic ? null : new Response(1, "Требуется вход в систему", null, null);
			if (pass == null)
				return new Response(1, "Нет пароля сеанса", null, null);
			pass = pass.ToUpperInvariant();
			if (sig == null)
			{
				if (pass.Equals(sessions[login]))
				{
					Log.info(tag + "session of " + login + " is open");
					return null;
				}
				Log.info(tag + "no session of " + login + " with this password: code 3");
				return new Response(3, "Сеанс не найден", null, null);
			}
			string keyFile = Path.Combine(Path.Combine(dataDir, "keys"), login + ".properties");
			if (login.IndexOfAny(new char[] { '/', '\\' }) >= 0 || login.StartsWith(".") || !File.Exists(keyFile))
			{
				Log.info(tag + "no public key registered for " + login);
				return new Response(2, "Ключ " + login + " не зарегистрирован", null, null);
			}
			if (!Signature.verify(Props.load(keyFile), Utils.fromHex(pass), Utils.fromHex(sig)))
			{
				Log.info(tag + "signature of " + login + " does not verify");
				return new Response(1, "Неверная подпись", null, null);
			}
			sessions[login] = pass;
			Log.info(tag + "signature of " + login + " verified, session opened");
			return null;
		}

		static Response resource(string rid, string tag)
		{
			if (rid == null || !rid.StartsWith("entity/"))
				return new Response(4, "Неизвестный ресурс " + rid, null, null);
			string name = rid.Substring(7);
			string folder = Path.Combine(Path.Combine(dataDir, "entities"), name);
			if (name.Length == 0 || name.IndexOfAny(new char[] { '/', '\\' }) >= 0 || name.StartsWith(".") || !Directory.Exists(folder))
				return new Response(4, "Ресурс " + rid + " не найден", null, null);
			Log.info(tag + "packing entity " + name);
			return new Response(0, "", "entity", EntityPacker.pack(folder));
		}
	}

	public class Request
	{
		public string encoding, service;
		public int contentLength;
		public byte[] body;
		Hashtable fields = new Hashtable();

		public string get(string k) { return (string) fields[k.ToUpperInvariant()]; }

		public string[] fieldNames()
		{
			string[] a = new string[fields.Count];
			fields.Keys.CopyTo(a, 0);
			Array.Sort(a);
			return a;
		}

		public static Request read(Stream s)
		{
			Request r = new Request();
			r.encoding = Encoding.ASCII.GetString(line(s));
			Encoding enc = Encoding.GetEncoding(r.encoding);
			r.service = enc.GetString(line(s));
			r.contentLength = int.Parse(enc.GetString(line(s)));
			string l;
			while ((l = enc.GetString(line(s))).Length > 0)
			{
				int c = l.IndexOf(':');
				if (c < 0)
					throw new IOException("bad header line " + l);
				r.fields[l.Substring(0, c).ToUpperInvariant()] = l.Substring(c + 1);
			}
			r.body = new byte[Math.Max(0, r.contentLength)];
			for (int got = 0, n; got < r.body.Length; got += n)
				if ((n = s.Read(r.body, got, r.body.Length - got)) <= 0)
					throw new EndOfStreamException("request body cut short");
			return r;
		}

		static byte[] line(Stream s)
		{
			MemoryStream m = new MemoryStream();
			int c;
			while ((c = s.ReadByte()) >= 0 && c != '\n')
				m.WriteByte((byte) c);
			if (c < 0)
				throw new EndOfStreamException("request header cut short");
			return m.ToArray();
		}
	}

	public class Response
	{
		public int code;
		public string message;
		public Hashtable fields = new Hashtable();
		public byte[] body;

		public Response(int code, string message, string contentType, byte[] body)
		{
			this.code = code;
			this.message = message;
			this.body = body;
			if (contentType != null)
				fields["CONTENT-TYPE"] = contentType;
		}

		/// <summary>Writes the header and body (gzipped when the request asked for FORMAT gzip).</summary>
		public void writeTo(Stream s, bool gzip)
		{
			if (body != null && gzip)
			{
				fields["FORMAT"] = "gzip";
				body = Utils.gzip(body);
			}
			Encoding enc = Encoding.GetEncoding(1251);
			StringBuilder sb = new StringBuilder("Windows-1251\n" + code + "\n" + message + "\n");
			foreach (DictionaryEntry e in fields)
				sb.Append(e.Key).Append(':').Append(e.Value).Append('\n');
			sb.Append('\n');
			byte[] h = enc.GetBytes(sb.ToString());
			s.Write(h, 0, h.Length);
			if (body != null)
				s.Write(body, 0, body.Length);
			s.Flush();
		}
	}

	/// <summary>
	/// Checks SIG over the session password as the client's CryptoEngine.sign makes it: GOST R 34.11-94
	/// digest (S-box Gost.SBOX, zero start vector), its bytes reversed (STDDigestEngine.doFinal), and for
	/// GOST R 34.10-2001 keys reversed once more (CryptoEngine.swapByteOrder); the signature bytes are
	/// taken as r | s, two big-endian halves, as BouncyCastle's signers verify them. The registered key
	/// file holds algorithm (GOST R 34.10-94 or GOST R 34.10-2001), its parameters as the key store's
	/// algorithm element names them (P, Q, A or P, A, B, Q, Px, Py) and the public key (Y or Qx, Qy), in hex.
	/// </summary>
	public static class Signature
	{
		public static bool verify(Hashtable k, byte[] data, byte[] sig)
		{
			bool ec = "GOST R 34.10-2001".Equals(k["algorithm"]);
			Gost3411Digest d = new Gost3411Digest(Gost.SBox);
			d.BlockUpdate(data, 0, data.Length);
			byte[] h = new byte[32];
			d.DoFinal(h, 0);
			if (!ec)
				Array.Reverse(h);
			IDsa signer;
			if (ec)
			{
				FpCurve curve = new FpCurve(num(k, "P"), num(k, "A"), num(k, "B"), num(k, "Q"), BigInteger.One);
				ECDomainParameters dom = new ECDomainParameters(curve, curve.CreatePoint(num(k, "Px"), num(k, "Py")), num(k, "Q"));
				signer = new ECGost3410Signer();
				signer.Init(false, new ECPublicKeyParameters(curve.CreatePoint(num(k, "Qx"), num(k, "Qy")), dom));
			}
			else
			{
				signer = new Gost3410Signer();
				signer.Init(false, new Gost3410PublicKeyParameters(num(k, "Y"), new Gost3410Parameters(num(k, "P"), num(k, "Q"), num(k, "A"))));
			}
			int half = sig.Length / 2;
			return signer.VerifySignature(h, new BigInteger(1, sig, 0, half), new BigInteger(1, sig, half, half));
		}

		static BigInteger num(Hashtable k, string name)
		{
			string v = (string) k[name];
			if (v == null)
				throw new ArgumentException("registered key lacks " + name);
			return new BigInteger(1, Utils.fromHex(v));
		}
	}

	public static class Log
	{
		static object sync = new object();

		public static void info(string msg)
		{
			lock (sync)
			{
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg);
				Console.Out.Flush();
			}
		}
	}

	/// <summary>name=value files; '#' and '!' lines are comments.</summary>
	public static class Props
	{
		public static Hashtable load(string path)
		{
			Hashtable h = new Hashtable();
			foreach (string raw in File.ReadAllLines(path))
			{
				string l = raw.Trim();
				int i = l.IndexOfAny(new char[] { '=', ':' });
				if (l.Length == 0 || l[0] == '#' || l[0] == '!' || i < 0)
					continue;
				h[l.Substring(0, i).Trim()] = l.Substring(i + 1).Trim();
			}
			return h;
		}
	}

	public static class Utils
	{
		public static bool equal(byte[] a, int aOff, byte[] b, int bOff, int len)
		{
			for (int i = 0; i < len; i++)
				if (a[aOff + i] != b[bOff + i])
					return false;
			return true;
		}

		public static byte[] sub(byte[] a, int off, int len)
		{
			byte[] r = new byte[len];
			Array.Copy(a, off, r, 0, len);
			return r;
		}

		public static string toHex(byte[] a, int off, int len)
		{
			return BitConverter.ToString(a, off, len).Replace("-", "");
		}

		public static byte[] fromHex(string s)
		{
			byte[] r = new byte[s.Length / 2];
			for (int i = 0; i < r.Length; i++)
				r[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
			return r;
		}

		public static byte[] gzip(byte[] data)
		{
			MemoryStream m = new MemoryStream();
			using (GZipStream z = new GZipStream(m, CompressionMode.Compress))
				z.Write(data, 0, data.Length);
			return m.ToArray();
		}

		/// <summary>
		/// Text as the client reads it, in code page 1251: UTF-8 sources are converted, anything that
		/// is not valid UTF-8 is taken to be 1251 already.
		/// </summary>
		public static byte[] toEntityText(byte[] b)
		{
			try
			{
				string s = new UTF8Encoding(false, true).GetString(b);
				return Encoding.GetEncoding(1251).GetBytes(s.TrimStart('\uFEFF'));
			}
			catch (ArgumentException)
			{
				return b;
			}
		}
	}
}
