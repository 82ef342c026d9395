/*
 * Plain holder for one signer's sign level, owner, time and key id, all kept as strings.
 * ContentUtils.parseSigners fills it from g, o, t and i lines, and formatSigners writes it back
 * the same way.
 */
namespace Garrevik.Handy.Document
{
	public class SignerInfo
	{
		public SignerInfo()
		{}
		
		public void setSignLevel(string signLevel) 
		{
			this.signLevel =signLevel;
		}
		
		public void setOwner(string owner)
		{
			this.owner=owner;
		}
		
		public void setTime(string time) 
		{
			this.time=time;
		}
		public void setKeyId(string keyId)
		{
			this.keyId=keyId;
		}
		public string getSignLevel() 
		{
			return signLevel;
		}

		public string getOwner()
		{
			return owner;
		}

		public  string getTime() 
		{
			return time;
		}
		
		public string getKeyId()
		{
			return keyId;
		}

		private string signLevel;
		private string owner;
		private string time;
		private string keyId;
	}
}
