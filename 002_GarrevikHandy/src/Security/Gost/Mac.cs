/*
 * Base for MAC engines: the single-byte and whole-array update overloads funnel into the abstract
 * ranged update. Call init with the key first.
 */
namespace Garrevik.Handy.Security.Gost
{
	public abstract class Mac
	{
		protected Mac()
		{
		}
		
		public void  update(byte b)
		{
			byte[] b2 = new byte[1];
			b2[0] = b;
			update(b2, 0, 1);
		}
		
		public void  update(byte[] b)
		{
			update(b, 0, b.Length);
		}
		
		public abstract void  init(byte[] key);
		public abstract void  update(byte[] b, int off, int len);
		public abstract byte[] doFinal();
	}
}
