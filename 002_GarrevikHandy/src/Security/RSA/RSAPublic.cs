/*
 * Raw RSA public-key operation: the input is read as a positive-sign integer and raised to the
 * public exponent modulo the modulus.
 */
using Garrevik.Handy.Util;

// ReSharper disable once CheckNamespace
namespace Garrevik.Handy.Security.RSA
{
    public class RSAPublic
    {
        private BigInteger mod, pubExp;

        public RSAPublic(byte[] mod, byte[] exp)
            : this(new BigInteger(1, mod), new BigInteger(1, exp))
        {
        }

        public RSAPublic(BigInteger mod, BigInteger exp)
        {
            this.mod = mod;
            this.pubExp = exp;
        }

        public byte[] encrypt(byte[] b)
        {
            BigInteger big = new BigInteger(1, b);
            // For example, with modulus 33 and exponent 3, the input byte 4 gives 4^3 = 64, and 64
            // mod 33 = 31.
            return big.modPow(pubExp, mod).toByteArray();
        }
    }
}
