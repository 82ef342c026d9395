/*
 * Signature contract: call initSign and then sign a hash, or call initVerify and then verify a
 * hash against a signature.
 */
namespace Garrevik.Handy.Security.Gost
{
	public abstract class Sign
	{
		protected Sign()
		{
		}
		
		public abstract void  initSign(PrivateKey key);
		public abstract byte[] sign(byte[] hash);
		public abstract void  initVerify(PublicKey key);
		public abstract bool verify(byte[] hash, byte[] sign);
	}
}
