/*
 * Key-pair generator contract: seed with init, call generate, then read GetPrivate and GetPublic.
 */
namespace Garrevik.Handy.Security.Gost
{
	public abstract class KeyGen
	{
		protected KeyGen()
		{
		}
		
		public abstract PrivateKey GetPrivate();
		public abstract PublicKey GetPublic();
		public abstract void  init(byte[] seed);
		public abstract void  generate();
		public abstract PublicKey GetPublic(PrivateKey privateKey);
	}
}
