/*
 * Stand-in for Garrevik.Security.Core (the maker's crypto library): the secure random generator,
 * BouncyCastle's SecureRandom (seeded by the system; UpdateSeed adds to its seed).
 */
using Org.BouncyCastle.Security;

namespace Garrevik.Security.Core
{
	public class SecurePRNG
	{
		internal readonly SecureRandom random = new SecureRandom();

		public void UpdateSeed(byte[] seed)
		{
			random.SetSeed(seed);
		}

		public void NextBytes(byte[] bytes)
		{
			random.NextBytes(bytes);
		}
	}
}
