/*
 * What the key wrappers share: algorithm parameters (AlgParamSpec), private keys and public keys.
 */
namespace Garrevik.Handy.Security.Gost
{
	public interface AlgParamSpec
	{
	}

	public interface PrivateKey
	{
		AlgParamSpec GetAlgParams();

		byte[] GetEncoded();
	}

	public interface PublicKey
	{
	}
}
