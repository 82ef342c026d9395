// Client profile and thesaurus tests (one class, as both use the shared ThesaurusManager).
using System.Collections;
using System.IO;
using Garrevik.Handy.Core;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util.Xml;
using Xunit;

public class ProfileTests
{
	const string Profile = "<client name=\"Ivan\"><attr name=\"phone\" val=\"123\"/>"
		+ "<Bank name=\"B1\"><BIC type=\"BIC\" code=\"044525\" acc=\"301\"/><BIC type=\"SWIFT\" code=\"SW1\"/><ClientAccounts>"
		+ "<Account number=\"408A\" type=\"0\" state=\"2\" currency=\"RUR\"/>"
		+ "<Account number=\"408B\" type=\"1\" state=\"2\" currency=\"USD\"/>"
		+ "<Account number=\"408C\" type=\"0\" state=\"5\" currency=\"RUR\"/>"
		+ "<Account number=\"408D\" type=\"9\" state=\"2\" currency=\"RUR\"/></ClientAccounts></Bank>"
		+ "<ClientCards><Card number=\"4111111111111111\" type=\"1\" cur=\"RUR\" state=\"0\"/>"
		+ "<Card number=\"5500000000000004\" type=\"3\" cur=\"USD\" state=\"1\"/></ClientCards>"
		+ "<ClientRights><module name=\"pay\"/></ClientRights></client>";

	private static XMLElement xml(string text)
	{
		XMLElement x = new XMLElement();
		x.parseFromReader(new StringReader(text));
		return x;
	}

	private static string[] field(ArrayList rows, string key)
	{
		string[] result = new string[rows.Count];
		for (int i = 0; i < rows.Count; i++)
			result[i] = (string)(rows[i] is Hashtable ? ((Hashtable)rows[i])[key] : rows[i]);
		return result;
	}

	[Fact]
	public void ClientProfileLookups()
	{
		ClientInfo ci = new ClientInfo(xml(Profile));
		Assert.Equal("Ivan", ci.getField("NAME"));
		Assert.Equal("123", ci.getField("PHONE"));
		Assert.Equal("301", ((Hashtable)ci.getBanksInfo()[0])["ACC"]);
		Assert.Same(ci.getBank("044525", "BIC"), ci.getBank("SW1", "SWIFT"));
		Assert.Null(ci.getBank("044525", "SWIFT"));
		Assert.Equal("USD", ci.getAccount("408B", "044525", "BIC")["CURRENCY"]);
		Assert.Equal("**** **** **** 1111", ci.getCard("4111111111111111")["MASKED_NUMBER"]);
		Assert.Equal(new[] { "4111111111111111" }, field(ci.getCards("TYPE=1,2;CUR=RUR"), "NUMBER"));
		Assert.Equal(new[] { "5500000000000004" }, field(ci.getCards("STATE=!0#2"), "NUMBER"));
		Assert.True(ci.CheckRights("pay"));
		Assert.False(ci.CheckRights("admin"));
	}

	[Fact]
	public void AccountFiltersReadTheThesaurus()
	{
		ThesaurusManager m = ThesaurusManager.getInstance();
		m.appendTopic("resources:main", new Topic(xml("<t id=\"ref/account_type\"><i id=\"a\" ID=\"0\" VALUE=\"Current\"/><i id=\"b\" ID=\"1\" VALUE=\"Deposit\"/></t>")));
		m.appendTopic("resources:main", new Topic(xml("<t id=\"ref/account_state\"><i id=\"a\" ID=\"2\" VALUE=\"Open\"/><i id=\"b\" ID=\"5\" VALUE=\"Closed\"/></t>")));
		ClientInfo ci = new ClientInfo(xml(Profile));
		Assert.Equal(4, ci.getAccounts("044525", "BIC", "").Count);
		Assert.Equal(new[] { "408A" }, field(ci.getAccountsVector("044525", "BIC", "TYPE=Current;CUR=RUR"), null));
		Assert.Equal(new[] { "408B", "408C" }, field(ci.getAccountsVector("044525", "BIC", "TYPE=Current(Closed)#Deposit"), null));
		Assert.Equal(new[] { "408B", "408C" }, field(ci.getAccountsVector("044525", "BIC", "TYPE=!Current"), null));
		Assert.Equal(new[] { "Deposit" }, field(ci.getAccountsInfo("044525", "BIC", "CUR=!RUR"), "TYPE"));
		Assert.Empty(ci.getAccounts("999", "BIC", "CUR=RUR"));
	}

	[Fact]
	public void ThesaurusPathsAndLists()
	{
		ThesaurusManager m = ThesaurusManager.getInstance();
		m.appendTopic("books", new Topic(xml("<cur id=\"currency\"><c id=\"rub\" code=\"810\" name=\"Rouble\"/>"
			+ "<c id=\"usd\" code=\"840\" name=\"Dollar\"/><c id=\"eur\" code=\"978\" name=\"Euro\"/></cur>")));
		Assert.Equal(":books:currency", m.getTopic("books:currency").getPath());
		Assert.Equal("Dollar", m.getTopic("books:currency:*[code=840]").getItem("name"));
		Assert.Equal("Euro", m.getRoot().getTopicItem("books:currency:eur", "name"));
		Assert.Null(m.getTopic("books:currency:*[code=1]"));
		Assert.Equal(new[] { "Euro" }, field(m.getTopicItemList("books:currency:*[code=978]", "name"), null));
		Assert.Equal(new[] { "810", "840", "978" }, field(m.getSortedTopicItemsList("books:currency:*", "code;name", "code", false), "code"));
		Assert.Equal(new[] { "978", "840", "810" }, field(m.getSortedTopicItemsList("books:currency:*", "code", "code", true), "code"));
		m.removeTopic("books:currency", "usd");
		Assert.Equal(new[] { "Euro", "Rouble" }, field(m.getSortedTopicItemsList("books:currency:*", "name", "name", false), "name"));
	}
}
