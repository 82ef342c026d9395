// Secure connection and bank requests (jobs 10, 11): IBTPClient over GSL and IBTP against the bank
// stand-in (stubs/BankServer, a child process), directly and through tinyproxy (started here).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garrevik.Handy.Core;
using Garrevik.Handy.Net;
using Garrevik.Handy.Net.GSL;
using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Security.RSA;
using Garrevik.Handy.Service;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using Xunit;

public class BankFixture : IDisposable
{
	public readonly KeyStoreFixture Keys = new KeyStoreFixture();
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "bank-" + Guid.NewGuid().ToString("N")), Base = Config.GetBaseDir(), Exe;
	public readonly StringBuilder Log = new StringBuilder();
	private readonly ArrayList procs = new ArrayList();

	public BankFixture()
	{
		string bin = AppDomain.CurrentDomain.BaseDirectory;   // tests/bin/CONFIG/net48
		Exe = Path.GetFullPath(Path.Combine(bin, "../../../../stubs/BankServer/bin/" + new DirectoryInfo(bin).Parent.Name + "/net48/BankServer.exe"));
		copy(Path.Combine(Path.GetDirectoryName(Exe), "data"), Path.Combine(Dir, "data"));
		// the client's 2001 key registered at the bank under its serial number; the 94 key is not
		GOST3410ECParamsWrapper p = (GOST3410ECParamsWrapper)Keys.Params["gost2001"];
		GOST3410ECPublicKeyWrapper q = (GOST3410ECPublicKeyWrapper)Keys.Public["gost2001"];
		Directory.CreateDirectory(Path.Combine(Dir, "data/keys"));
		File.WriteAllText(Path.Combine(Dir, "data/keys/gost2001-1.properties"), "algorithm=GOST R 34.10-2001\nP=" + hex(p.GetP()) + "\nA=" + hex(p.GetA())
			+ "\nB=" + hex(p.GetB()) + "\nQ=" + hex(p.GetQ()) + "\nPx=" + hex(p.GetPx()) + "\nPy=" + hex(p.GetPy()) + "\nQx=" + hex(q.GetQx()) + "\nQy=" + hex(q.GetQy()) + "\n");
		start("mono", quote(Exe) + " --port 0 --data " + quote(Path.Combine(Dir, "data")) + " --client-dir " + quote(Base));
		string port = null;
		for (int i = 0; i < 600 && port == null; i++, Thread.Sleep(100))
			lock (Log)
			{
				int at = Log.ToString().IndexOf("listening on 127.0.0.1:");
				if (at >= 0 && Log.ToString().IndexOf('\n', at) > 0)
					port = Log.ToString().Substring(at + 23).Split('\n')[0].Trim();
			}
		if (port == null)
			throw new Exception("the bank stand-in did not start:\n" + Log);
		// the client's settings point at this machine: connection.txt beside the library, public_gsl written by the stand-in
		File.WriteAllText(Path.Combine(Base, "connection.txt"), "host=127.0.0.1\nport=" + port + "\n");
		ConnectionProperties.Instance.load();
		// this machine may count as offline (NetworkManager's rule); going online is the user's yes
		NetworkManager nm = NetworkManager.getInstance(5);
		if (!nm.IsConnected)
			nm.IsConnected = true;
	}

	public static string hex(byte[] b) { return Utils.bytesToHex(b); }
	public static string quote(string s) { return "\"" + s + "\""; }

	private static void copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from))
			copy(d, Path.Combine(to, Path.GetFileName(d)));
	}

	public Process start(string file, string args)
	{
		Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
		procs.Add(p);
		DataReceivedEventHandler h = (s, e) => { lock (Log) Log.Append(e.Data).Append('\n'); };
		p.OutputDataReceived += h;
		p.ErrorDataReceived += h;
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		return p;
	}

	public static int freePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>Starts tinyproxy on a free port, allowing CONNECT to the stand-in, with BasicAuth when user is given.</summary>
	public string startProxy(string user, string pass)
	{
		int port = freePort();
		string conf = Path.Combine(Dir, "tinyproxy" + port + ".conf");
		File.WriteAllText(conf, "Port " + port + "\nListen 127.0.0.1\nTimeout 60\nMaxClients 20\nAllow 127.0.0.1\nLogLevel Info\nConnectPort "
			+ ConnectionProperties.Instance.getProperty("port") + "\n" + (user != null ? "BasicAuth " + user + " " + pass + "\n" : ""));
		start("tinyproxy", "-d -c " + quote(conf));
		for (int i = 0; i < 200; i++, Thread.Sleep(100))
			try { new TcpClient("127.0.0.1", port).Close(); return port.ToString(); }
			catch (SocketException) { }
		throw new Exception("tinyproxy did not start:\n" + Log);
	}

	public void Dispose()
	{
		foreach (Process p in procs)
			try { p.Kill(); p.WaitForExit(5000); } catch (Exception) { }
		NetworkManager.getInstance().EnableRaisingEvents = false;
		File.Delete(Path.Combine(Base, "connection.txt"));
		File.Delete(Path.Combine(Base, "public_gsl"));
		Directory.Delete(Dir, true);
		Keys.Dispose();
	}
}

[Collection("Scripts")]
public class NetTests : IClassFixture<BankFixture>, IDisposable
{
	/// <summary>Hands on an entity package's bytes as they arrive (the client's own reader is 003's).</summary>
	class BytesReader : IEntityReader
	{
		public IList read(Stream s)
		{
			MemoryStream m = new MemoryStream();
			s.CopyTo(m);
			return new ArrayList { m.ToArray() };
		}
	}

	private readonly BankFixture fx;

	public NetTests(BankFixture fx)
	{
		this.fx = fx;
		ContentTypeFactory.EntityReader = new BytesReader();
	}

	public void Dispose() { ContentTypeFactory.EntityReader = new Garrevik.Handy.Entity.EntityReader(); }

	/// <summary>The client as the program makes it: server from the connection settings, GSL key from public_gsl, a key selected.</summary>
	private IBTPClient client(string alias, string proxyPort, string login, string pass)
	{
		ConnectionProperties cp = ConnectionProperties.Instance;
		IBTPClient c = IBTPClient.getInstance(cp.getProperty("host"), cp.getProperty("port"), "handy",
			proxyPort == null ? null : "127.0.0.1", proxyPort, login, pass);
		c.initGslContext(Utils.hexToBytes(cp.getProperty("RSAModulus")), Utils.hexToBytes(cp.getProperty("RSAPublicExponent")));
		CryptoEngine ce = CryptoHelper.getEngine();
		ce.loadKeystore(fx.Keys.Path, KeyStoreFixture.KsPass);
		ce.selectPrivateKey(alias, KeyStoreFixture.KeyPass);
		CryptoHelper.getInstance().resetSessionPassword();
		return c;
	}

	private Response call(IBTPClient c, string uid, string rid)
	{
		Hashtable p = new Hashtable();
		if (rid != null)
			p["RID"] = rid;
		Task<Response> t = Task.Run(() => c.doRequest(new Request(uid, p, null)));
		Assert.True(t.Wait(60000), "no answer within a minute:\n" + fx.Log);
		return t.Result;
	}

	private Response services(string proxyPort, string login, string pass)
	{
		using (IBTPClient c = client("gost2001", proxyPort, login, pass))
			return call(c, "GET_SERVICES", null);
	}

	[Fact]
	public void LogsInGetsTheServicesAndAnEntityAndLogsInAgainOnCode3()
	{
		using (IBTPClient c = client("gost2001", null, null, null))
		{
			Response r = call(c, "GET_SERVICES", null);
			Assert.True("0" == r.getResponseCode(), r.getData() + "\n" + fx.Log);
			c.addServices((XMLElement)r.getData());
			r = call(c, "GET_RESOURCE", "entity/demo");   // in the open session
			Assert.Equal("0", r.getResponseCode());
			string res = Path.Combine(fx.Dir, "demo.res");
			Assert.True(fx.start("mono", BankFixture.quote(fx.Exe) + " pack " + BankFixture.quote(Path.Combine(fx.Dir, "data/entities/demo")) + " " + BankFixture.quote(res)).WaitForExit(60000));
			MemoryStream packed = new MemoryStream();
			using (GZipStream z = new GZipStream(File.OpenRead(res), CompressionMode.Decompress))
				z.CopyTo(packed);
			Assert.Equal(packed.ToArray(), ((IList)r.getData())[0]);
			CryptoHelper.getInstance().nextSessionPassword();   // one the bank never saw: code 3, log in again
			Assert.Equal("0", call(c, "GET_SERVICES", null).getResponseCode());
			Assert.Contains("code 3", fx.Log.ToString());
		}
	}

	[Fact]
	public void HeaderValueKeepsItsColonsAndARequestCancelsBeforeItsAnswer()
	{
		Garrevik.Handy.Net.Protocol.IBTPHeader h = new Garrevik.Handy.Net.Protocol.IBTPHeader(), back = new Garrevik.Handy.Net.Protocol.IBTPHeader();
		h.set("T", "18.12.2026 10:00:00");
		MemoryStream m = new MemoryStream();
		h.writeTo(m);
		m.Position = 0;
		back.parseFrom(m);
		Assert.Equal("18.12.2026 10:00:00", back.get("T"));
		Garrevik.Handy.Net.Protocol.IBTPConnection con = new Garrevik.Handy.Net.Protocol.IBTPConnection("127.0.0.1", 1);
		con.stopRequest();
		Assert.True(con.WasCanceled);
	}

	[Fact]
	public void UnregisteredKeyIsRefusedAtLogin()
	{
		Response r;
		using (IBTPClient c = client("gost94", null, null, null))
			r = call(c, "GET_SERVICES", null);
		Assert.Equal("2", r.getResponseCode());
		Assert.Contains("gost94-1", (string)r.getData());
	}

	[Fact]
	public void HandshakeReplyWithABadMacIsRefused()
	{
		TcpListener fake = new TcpListener(IPAddress.Loopback, 0);
		fake.Start();
		int port = ((IPEndPoint)fake.LocalEndpoint).Port;
		Task.Run(() =>
		{
			using (Socket s = fake.AcceptSocket())
			{
				byte[] b = new byte[1024];
				s.ReceiveTimeout = 10000;
				s.Receive(b);                 // client hello
				s.Send(new byte[32]);         // session ID
				s.Receive(b);                 // the keys under RSA
				s.Send(new byte[8]);          // FINISH whose MACs were never made from those keys
				s.Receive(b);
			}
		});
		ConnectionProperties cp = ConnectionProperties.Instance;
		GSLContext.putContext("127.0.0.1", port, GSLContext.createContext(new RSAPublic(
			Utils.hexToBytes(cp.getProperty("RSAModulus")), Utils.hexToBytes(cp.getProperty("RSAPublicExponent")))));
		GSLSocket sock = GSLSocketFactory.getDefaultFactory().createSocket("127.0.0.1", port);
		sock.ReceiveTimeout = 10000;
		Assert.Contains("Bad MAC1", Assert.Throws<GSLException>(() => sock.getOutputStream()).Message);
		fake.Stop();
	}

	[Fact]
	public void RequestsGoThroughAProxyWithAndWithoutItsLoginAndNoLoginGets407()
	{
		string open = fx.startProxy(null, null), locked = fx.startProxy("clerk", "secret");
		Assert.True("0" == services(open, null, null).getResponseCode(), fx.Log.ToString());
		Assert.True("0" == services(locked, "clerk", "secret").getResponseCode(), fx.Log.ToString());
		Response r = services(locked, null, null);
		Assert.Equal("407", r.getResponseCode());
		Assert.Contains("Неправильный пароль или логин для прокси-сервера", (string)r.getData());
		// a wrong login: this tinyproxy (1.11.1) answers 401, later ones 407; either way the client refuses
		Assert.Contains(services(locked, "clerk", "wrong").getResponseCode(), new[] { "401", "407" });
	}
}
