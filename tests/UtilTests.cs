// Tests of the utils part (properties files, sums in words) and the rules under it: validators, XML, tokenizer.
using System;
using System.Collections;
using System.IO;
using System.Text;
using Garrevik.Handy.Text;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using Xunit;

public class UtilTests
{
	[Fact]
	public void PropertiesLoadAndSaveBack()
	{
		// Cp1251 bytes with comment lines starting with # and !, a backslash continuation whose
		// next line's leading spaces are dropped, an escaped space in a key, a colon as separator
		// and a bare key; only four entries survive, and the bare key maps to an empty string.
		byte[] src = Encoding.GetEncoding(1251).GetBytes("# note\nname = Иван\nlist=1,\\\n   2\nkey\\ one:v=1\n! other\nempty\n");
		Hashtable t = Properties.Load(new MemoryStream(src));
		Assert.Equal(4, t.Count);
		Assert.Equal("Иван", t["name"]);
		Assert.Equal("1,2", t["list"]);
		Assert.Equal("v=1", t["key one"]);
		Assert.Equal("", t["empty"]);
		// A leading space, a tab and a # in a value must be escaped by Save, or Load would trim,
		// split or drop them.
		t["tab"] = " a\tb#";
		MemoryStream saved = new MemoryStream();
		Properties.Save(t, saved);
		Hashtable back = Properties.Load(new MemoryStream(saved.ToArray()));
		Assert.Equal(t.Count, back.Count);
		foreach (DictionaryEntry e in t)
			Assert.Equal(e.Value, back[e.Key]);
	}

	[Fact]
	public void SumsInWords()
	{
		// The words end with a space so a unit name can be appended; FEMALE_SORT turns a final
		// один into одна.
		VerbalNumber n = new VerbalNumber("2021");
		Assert.Equal("две тысячи двадцать один ", n.ToString());
		Assert.Equal("две тысячи двадцать одна ", n.ToString(VerbalNumber.FEMALE_SORT));
		// getCase reports the case for a following unit noun: 2021 gives nominative, a number
		// ending in 12 genitive, 23 accusative.
		Assert.Equal(VerbalNumber.NOMINITIVE_CASE, n.getCase());
		n = new VerbalNumber("12345001900112");
		Assert.Equal("двенадцать триллионов триста сорок пять миллиардов один миллион девятьсот тысяч сто двенадцать ", n.ToString());
		Assert.Equal(VerbalNumber.GENITIVE_CASE, n.getCase());
		Assert.Equal(VerbalNumber.ACCUSATIVE_CASE, new VerbalNumber("23").getCase());
		// the caller puts the currency name straight after the words: "ноль рублей"
		Assert.Equal("ноль рублей", new VerbalNumber("0").ToString() + "рублей");
	}

	[Fact]
	public void ValidatorsAcceptAndRefuse()
	{
		// The asserts show ten digits before the point pass and eleven fail; Format pads to two
		// decimals and cuts extra digits without rounding, so 1.239 becomes 1.23.
		Validator num = ValidatorFactory.GetValidator("number", "1.2d;13");
		Assert.True(num.IsValid("1234.50"));
		Assert.False(num.IsValid("12a"));
		Assert.False(num.IsValid("1.2.3"));
		Assert.False(num.IsValid("12345678901"));
		Assert.False(num.IsValid("123456789012.5"));   // too long, with a shorter fraction
		Assert.True(num.IsValid("1234567890.123"));
		Assert.Equal("5.00", num.Format("5"));
		Assert.Equal("1.23", num.Format("1.239"));
		// After the length, a rule starting with ! lists the only allowed characters, while a
		// plain list, as in 10;<>, names refused ones; the type name ignores case.
		Validator digits = ValidatorFactory.GetValidator("text", "5;!0123456789");
		Assert.True(digits.IsValid("123"));
		Assert.False(digits.IsValid("12a"));
		Assert.False(digits.IsValid("123456"));
		Assert.False(ValidatorFactory.GetValidator("TEXT", "10;<>").IsValid("a<b"));
		Validator date = ValidatorFactory.GetValidator("date", ".");
		// Leap years are checked: 29 February passes in 2020 and fails in 2021.
		Assert.True(date.IsValid("29.02.2020"));
		Assert.False(date.IsValid("29.02.2021"));
		Assert.Throws<InvalidFormaterRuleException>(() => ValidatorFactory.GetValidator("number", "13"));
		Assert.Throws<ArgumentException>(() => ValidatorFactory.GetValidator("money", "1"));
	}

	[Fact]
	public void XmlRoundTrip()
	{
		string text = "<form id=\"f1\" title=\"a &amp; &quot;b&quot;\"><label>x &lt; y</label><field name=\"sum\"/></form>";
		XMLElement x = new XMLElement();
		x.parseFromReader(new StringReader(text));
		// Entities are decoded on reading and encoded again by ToString, so the text comes back
		// unchanged.
		Assert.Equal(text, x.ToString());
		Assert.Equal("a & \"b\"", x.getStringAttribute("title"));
		Assert.Equal("x < y", x.getSingleNode("label").getContent());
		x = new XMLElement();
		x.parseFromReader(new StringReader("<?xml version=\"1.0\"?>\n<a>\n <b/>\n <!-- c -->\n</a>"));
		// The declaration, comments and whitespace-only text are dropped.
		Assert.Equal("<a><b/></a>", x.ToString());
	}

	[Fact]
	public void TokenizerDelimiters()
	{
		Assert.Equal(new[] { "a", "b" }, tokens(new StringTokenizer(";a;;b;", ";")));
		// With delimiters returned, each delimiter character becomes its own token; without that,
		// empty tokens between delimiters are skipped.
		Assert.Equal(new[] { "g=1", "\n", "\n", "#", "o=x" }, tokens(new StringTokenizer("g=1\n\n#o=x", "\n#", true)));
	}

	private static string[] tokens(StringTokenizer st)
	{
		ArrayList list = new ArrayList();
		while (st.hasMoreTokens())
			list.Add(st.nextToken());
		return (string[])list.ToArray(typeof(string));
	}
}
