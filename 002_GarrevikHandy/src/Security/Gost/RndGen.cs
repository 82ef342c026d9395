/*
 * Contract for a seedable random source that fills arrays supplied by the caller.
 */
namespace Garrevik.Handy.Security.Gost
{
	public abstract class RndGen
	{
		protected RndGen()
		{
        }

        public abstract void setSeed(byte[] seed);

        public abstract void nextBytes(byte[] bytes);
    }
}
