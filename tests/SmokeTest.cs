using Xunit;
public class SmokeTest { [Fact] public void Runs() { Assert.Equal("1000", new Garrevik.Handy.Util.BigInteger("1000").ToString()); } }
