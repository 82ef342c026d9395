// Keys and signing (job 9): key stores, GOST key generation, signing, shared key, random bytes,
// client properties stored encrypted.
using System;
using System.Collections;
using System.IO;
using System.Text;
using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Util;
using Org.BouncyCastle.Asn1.CryptoPro;
using Xunit;

public class KeyStoreFixture : IDisposable
{
	public static readonly char[] KsPass = "store-pass".ToCharArray(), KeyPass = "key-pass".ToCharArray();
	public readonly string Path = System.IO.Path.GetTempFileName();
	public readonly Hashtable Public = new Hashtable(), Params = new Hashtable();

	public KeyStoreFixture()
	{
		KeyStore ks = new KeyStore();
		GOST3410ParamsWrapper p94 = GOST3410ParamsWrapper.getLegacy();
		add(ks, "gost94", p94, new STDKeyGenerator(p94.GetParams()));
		var c = ECGost3410NamedCurves.GetByName("GostR3410-2001-CryptoPro-A");
		var ec = new GOST3410ECParamsWrapper(c.Curve.Field.Characteristic.ToByteArrayUnsigned(), c.Curve.A.GetEncoded(),
			c.Curve.B.GetEncoded(), c.N.ToByteArrayUnsigned(), c.G.AffineXCoord.GetEncoded(), c.G.AffineYCoord.GetEncoded());
		add(ks, "gost2001", ec, new STDECKeyGenerator(ec.Params));
		using (FileStream fs = new FileStream(Path, FileMode.Create))
			ks.store(new StreamWriter(fs), KsPass);
	}

	private void add(KeyStore ks, string alias, AlgParamSpec spec, KeyGen gen)
	{
		gen.generate();
		KeyInfo info = new KeyInfo { system_id = 1, system_name = "bank", key_id = alias + "-1", key_alias = alias, crypto_type = "std" };
		ks.setKey(info, gen.GetPrivate(), KeyPass);
		Public[alias] = gen.GetPublic(gen.GetPrivate());
		Params[alias] = spec;
	}

	public void Dispose() { File.Delete(Path); }
}

public class SecurityTests : IClassFixture<KeyStoreFixture>
{
	private static readonly byte[] Message = Encoding.ASCII.GetBytes("pay 100.00 to account 40702810");
	private readonly KeyStoreFixture fx;

	public SecurityTests(KeyStoreFixture fx) { this.fx = fx; }

	private CryptoEngine select(string alias, char[] keyPass)
	{
		CryptoEngine engine = new CryptoEngine();
		engine.loadKeystore(fx.Path, KeyStoreFixture.KsPass);
		engine.selectPrivateKey(alias, keyPass);
		return engine;
	}

	private bool verify(string alias, byte[] message, byte[] sign)
	{
		Digest digest = CryptoFactory.getInstance().getDigestEngine();
		digest.init(new byte[32]);
		digest.update(message);
		byte[] hash = digest.doFinal();
		if (alias == "gost2001")
			Utils.swapByteOrder(hash, 0, hash, 0, hash.Length, hash.Length);
		Sign engine = CryptoFactory.getInstance().getSignEngine((AlgParamSpec)fx.Params[alias]);
		engine.initVerify((PublicKey)fx.Public[alias]);
		return engine.verify(hash, sign);
	}

	[Theory]
	[InlineData("gost94")]
	[InlineData("gost2001")]
	public void SignedMessageVerifiesAndAChangedOneFails(string alias)
	{
		CryptoEngine engine = select(alias, KeyStoreFixture.KeyPass);
		Assert.Equal(alias + "-1", engine.getKeySN());
		byte[] sign = engine.sign(Message);
		Assert.True(verify(alias, Message, sign));
		byte[] changed = (byte[])Message.Clone();
		changed[4] ^= 1;
		Assert.False(verify(alias, changed, sign));
	}

	[Fact]
	public void WrongKeyPasswordGivesAKeyWhoseSignaturesFail()
	{
		Assert.False(verify("gost2001", Message, select("gost2001", "wrong".ToCharArray()).sign(Message)));
	}

	[Fact]
	public void SharedKeyDependsOnTheRandomAndTheKey()
	{
		byte[] r = new byte[32];
		CryptoHelper.getEngine().getRandomBytes(r);
		byte[] k94 = select("gost94", KeyStoreFixture.KeyPass).getSharedKey(r);
		Assert.Equal(32, k94.Length);
		Assert.Equal(k94, select("gost94", KeyStoreFixture.KeyPass).copy().getSharedKey(r));
		Assert.NotEqual(k94, select("gost2001", KeyStoreFixture.KeyPass).getSharedKey(r));
		r[0] ^= 1;
		Assert.NotEqual(k94, select("gost94", KeyStoreFixture.KeyPass).getSharedKey(r));
	}

	[Fact]
	public void SessionPasswordsAreFreshRandomBytes()
	{
		CryptoHelper helper = CryptoHelper.getInstance();
		helper.nextSessionPassword();
		byte[] first = helper.getSessionPassword();
		helper.nextSessionPassword();
		Assert.Equal(32, first.Length);
		Assert.NotEqual(first, helper.getSessionPassword());
		Assert.NotEqual(new byte[32], first);
	}

	[Fact]
	public void KeyStoreSavedUnderANewPasswordLoadsOnlyWithIt()
	{
		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, new byte[8192]);   // an older, longer file in the way
		try
		{
			CryptoEngine engine = new CryptoEngine();
			engine.createKeystore(path);
			engine.saveKeystore("new-pass".ToCharArray());
			engine.loadKeystore(path, "new-pass".ToCharArray());
			Assert.Empty(engine.getKeyAliases());

			File.Copy(fx.Path, path, true);
			engine.loadKeystore(path, KeyStoreFixture.KsPass);
			engine.selectPrivateKey("gost94", KeyStoreFixture.KeyPass);
			engine.storeSelectedKey("new-key-pass".ToCharArray());
			engine.saveKeystore("new-pass".ToCharArray());
			Assert.True(verify("gost94", Message, engine.copy().sign(Message)));   // the engine reads the key under its new password
			Assert.Throws<IOException>(() => new CryptoEngine().loadKeystore(path, KeyStoreFixture.KsPass));
			engine = new CryptoEngine();
			engine.loadKeystore(path, "new-pass".ToCharArray());
			Assert.Equal(new[] { "gost2001", "gost94" }, sorted(engine.getKeyAliases()));
			engine.selectPrivateKey("gost94", "new-key-pass".ToCharArray());
			Assert.True(verify("gost94", Message, engine.sign(Message)));
		}
		finally { File.Delete(path); }
	}

	[Fact]
	public void KeyKeepsItsCryptoTypeThroughTheStore()
	{
		KeyStore ks;
		using (FileStream fs = File.OpenRead(fx.Path))
			ks = KeyStore.load(fs, KeyStoreFixture.KsPass);
		KeyInfo info = ks.getKeyInfo("gost94").copy();
		info.key_alias = "other";
		info.crypto_type = "other-type";
		ks.setKey(info, ks.getKey("gost94", KeyStoreFixture.KeyPass), KeyStoreFixture.KeyPass);
		MemoryStream ms = new MemoryStream();
		ks.store(new StreamWriter(ms), KeyStoreFixture.KsPass);
		KeyStore back = KeyStore.load(new MemoryStream(ms.ToArray()), KeyStoreFixture.KsPass);
		Assert.Equal("other-type", back.getKeyInfo("other").crypto_type);
		Assert.Equal("std", back.getKeyInfo("gost94").crypto_type);
	}

	private static string[] sorted(ICollection c)
	{
		string[] a = new string[c.Count];
		c.CopyTo(a, 0);
		Array.Sort(a);
		return a;
	}

	[Fact]
	public void FileThatIsNotAKeyStoreIsRefused()
	{
		string path = Path.GetTempFileName();
		File.WriteAllText(path, new string('x', 500));
		try { Assert.Throws<IOException>(() => new CryptoEngine().loadKeystore(path, KeyStoreFixture.KsPass)); }
		finally { File.Delete(path); }
	}

	[Fact]
	public void OldFormatKeyStoreLoadsAndSavesInItsFormat()
	{
		byte[] xml = FileKeystoreShielder.decodeKeystore(File.ReadAllBytes(fx.Path), KeyStoreFixture.KsPass);
		Digest digest = CryptoFactory.getInstance().getDigestEngine();
		digest.init(new byte[32]);
		digest.update(Utils.charsToBytes(KeyStoreFixture.KsPass));
		Cipher cipher = CryptoFactory.getInstance().getCipherOFB();
		cipher.init(Cipher.ENCRYPT_MODE, digest.doFinal(), KeyStore.CIPHER_SYNC);
		MemoryStream old = new MemoryStream();
		old.Write(new byte[] { (byte)'i', (byte)'B', (byte)'K', (byte)'S', 2, 0, 19, 0 }, 0, 8);
		byte[] body = cipher.crypt(xml);
		old.Write(body, 0, body.Length);

		KeyStore ks = KeyStore.load(new MemoryStream(old.ToArray()), KeyStoreFixture.KsPass);
		Assert.Equal(KeyStore.VER_2_0_13, ks.getVersion());
		MemoryStream saved = new MemoryStream();
		ks.store(new StreamWriter(saved), KeyStoreFixture.KsPass);
		KeyStore again = KeyStore.load(new MemoryStream(saved.ToArray()), KeyStoreFixture.KsPass);
		Assert.Equal(KeyStore.VER_2_0_13, again.getVersion());
		Assert.Equal(ks.getKey("gost2001", KeyStoreFixture.KeyPass).GetEncoded(), again.getKey("gost2001", KeyStoreFixture.KeyPass).GetEncoded());
	}

	[Fact]
	public void ClientPropertiesAreStoredEncryptedAndReadBack()
	{
		ClientProperties props = ClientProperties.Instance;
		props.setProperty("server.url", "http://127.0.0.1:8443");
		props.store();
		string file = Path.Combine(Config.GetBaseDir(), ".iBank2");
		Assert.DoesNotContain("server.url", Encoding.ASCII.GetString(File.ReadAllBytes(file)));
		props.setProperty("server.url", "changed");
		props.load();
		Assert.Equal("http://127.0.0.1:8443", props.getProperty("server.url"));
		props.delete();
	}
}
