/*
 * A GOST 28147-89 cipher in one mode (STDCipherECB, STDCipherCFB, STDCipherOFB): init with a key
 * and synchro, then crypt.
 */
namespace Garrevik.Handy.Security.Gost
{
	public abstract class Cipher
	{
		public const int ENCRYPT_MODE = 0;
		public const int DECRYPT_MODE = 1;

		public abstract void init(int opmode, byte[] key, byte[] sync);

		public abstract void crypt(byte[] src, int srcOff, byte[] dst, int dstOff, int len);

		public byte[] crypt(byte[] src)
		{
			return crypt(src, 0, src.Length);
		}

		public byte[] crypt(byte[] src, int off, int len)
		{
			byte[] dst = new byte[len];
			crypt(src, off, dst, 0, len);
			return dst;
		}
	}
}
