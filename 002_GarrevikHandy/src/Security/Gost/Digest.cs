/*
 * Base for hash engines: the single-byte and whole-array update overloads funnel into the abstract
 * ranged update. Call init, then update, then doFinal.
 */
namespace Garrevik.Handy.Security.Gost
{
	public abstract class Digest
	{
		public const int DIGEST_LENGTH = 32;
		
		protected Digest()
		{
		}
		
		public void  update(byte b)
		{
			byte[] b2 = new byte[1];
			b2[0] = b;
			update(b2, 0, 1);
		}
		
		public void update(byte[] b)
		{
			update(b, 0, b.Length);
		}
		
		public abstract void  init(byte[] sync);
		public abstract void  update(byte[] m, int offset, int len);
		public abstract byte[] doFinal();
	}
}
