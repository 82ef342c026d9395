// Tests of documents and lists read from the server's key=value text and written back.
using System;
using System.Collections;
using System.IO;
using System.Text;
using Garrevik.Handy.Core;
using Garrevik.Handy.Document;
using Garrevik.Handy.Util.Xml;
using Xunit;

public class DocumentTests
{
	const string Form = "<document TYPE=\"doc/pay\">"
		+ "<field ID=\"1\" NAME=\"sum\" FORMATER=\"number\" FORMATER-RULE=\"1.2d;13\"/>"
		+ "<field ID=\"2\" NAME=\"note\" FORMATER=\"text\" FORMATER-RULE=\"20\" REQUIRED=\"0\" EXCLUDE=\"1\"/>"
		+ "<field ID=\"3\" NAME=\"rows\" FORMATER=\"list\" REQUIRED=\"0\"><field ID=\"1\" NAME=\"acc\" FORMATER=\"text\" FORMATER-RULE=\"5;!0123456789\"/></field>"
		+ "</document>";

	private static StreamReader reader(string text)
	{
		return new StreamReader(new MemoryStream(Encoding.GetEncoding(1251).GetBytes(text)), Encoding.GetEncoding(1251));
	}

	private static string written(Action<StreamWriter> write)
	{
		MemoryStream ms = new MemoryStream();
		StreamWriter w = new StreamWriter(ms, Encoding.GetEncoding(1251));
		write(w);
		w.Flush();
		return Encoding.GetEncoding(1251).GetString(ms.ToArray());
	}

	[Fact]
	public void DocumentParsedWrittenAndEncoded()
	{
		XMLElement xml = new XMLElement();
		xml.parseFromReader(new StringReader(Form));
		Document doc = new Document(xml);
		Assert.Equal("doc/pay", doc.getType());
		Content c = doc.getContent();
		c.parseFrom(reader("1=10.50\n2=a\\nb\n3.1.1=40818\n3.0.1=40817\n\n9=not read\n"));
		Assert.Equal("10.50", c.Get("sum"));
		Assert.Equal("a\nb", c.Get("note"));
		Assert.Equal(2, c.getFieldRecordCount("rows"));
		Assert.Equal("40818", c.Get("rows", "1", "acc"));
		Assert.Equal("sum=10.50\nrows.0.acc=40817\nrows.1.acc=40818\n", c.ToString());
		Assert.Equal("sum=10.50\nnote=a\nb\nrows.0.acc=40817\nrows.1.acc=40818\n", c.ToString(true));
		Assert.Equal("1=10.50\n2=a\\nb\n3.0.1=40817\n3.1.1=40818\n\n", written(c.writeTo));
		byte[] enc = c.getEncoded();
		Assert.Equal(2 * c.ToString().Length, enc.Length);
		Assert.Equal(new byte[] { 0, (byte)'s', 0, (byte)'u' }, new[] { enc[0], enc[1], enc[2], enc[3] });
		Assert.Equal(2 * c.ToString(true).Length, c.getEncodedWithExcludedFields().Length);
		Assert.Throws<ArgumentException>(() => c.parseFrom(reader("7=x\n\n")));

		Content one = new Document(xml).getContent();   // records numbered from one
		one.parseFrom(reader("1=1\n3.1.1=40817\n3.2.1=40818\n\n"));
		Assert.Equal("1=1\n2=\n3.1.1=40817\n3.2.1=40818\n\n", written(one.writeTo));
	}

	[Fact]
	public void SignersFormattedAndParsedBack()
	{
		ArrayList signers = new ArrayList();
		foreach (string owner in new[] { "Ivanov", "Petrov" })
		{
			SignerInfo s = new SignerInfo();
			s.setSignLevel("1");
			s.setOwner(owner);
			s.setTime("18.12.2026 10:00:00");
			s.setKeyId(owner + "-key");
			signers.Add(s);
		}
		ArrayList back = ContentUtils.parseSigners(ContentUtils.formatSigners(signers));
		Assert.Equal(2, back.Count);
		Assert.Equal("Ivanov", ((SignerInfo)back[0]).getOwner());
		Assert.Equal("Petrov-key", ((SignerInfo)back[1]).getKeyId());
		Assert.Empty(ContentUtils.parseSigners(ContentUtils.formatSigners(new ArrayList())));
	}

	[Fact]
	public void RequiredAndSyntaxChecks()
	{
		XMLElement xml = new XMLElement();
		xml.parseFromReader(new StringReader(Form));
		Content c = new Content(xml);
		Assert.Equal("sum", c.checkRequiredField());
		c.Set("sum", "12.5");
		Assert.Null(c.checkRequiredField());
		Assert.Null(c.checkSyntax());
		c.Set("sum", "12a");
		Assert.Equal("sum", c.checkSyntax());
		c.Set("rows", "0", "acc", "4x");
		Assert.Equal("acc", c.getContentItem("rows").getList().Get("0").checkSyntax());
		Assert.Throws<ArgumentException>(() => c.Set("nope", "1"));
		Assert.Throws<ArgumentException>(() => new Document(xml).setStatus("12a"));
	}

	[Fact]
	public void ListParsedAndWrittenBack()
	{
		ContentList list = ContentList.parseFrom(reader("CT=list\nCOUNT=2\n\nID=1\nNOTE=a\\\\b=c\n\nID=2\nNOTE=x\\ny\n\n"));
		Assert.Equal("2", list.getHeader()["COUNT"]);
		Assert.Equal(2, list.getItems().Count);
		Assert.Equal("a\\b=c", ((Hashtable)list.getItems()[0])["NOTE"]);
		Assert.Equal("x\ny", ((Hashtable)list.getItems()[1])["NOTE"]);
		ContentList back = ContentList.parseFrom(reader(written(list.writeTo)));
		same(list.getHeader(), back.getHeader());
		Assert.Equal(2, back.getItems().Count);
		for (int i = 0; i < 2; i++)
			same((Hashtable)list.getItems()[i], (Hashtable)back.getItems()[i]);
	}

	private static void same(Hashtable a, Hashtable b)
	{
		Assert.Equal(a.Count, b.Count);
		foreach (DictionaryEntry e in a)
			Assert.Equal(e.Value, b[e.Key]);
	}
}
