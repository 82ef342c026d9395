/*
 * An arbitrary-precision integer with the operations the client calls, handing the arithmetic on
 * to System.Numerics.BigInteger. Byte arrays are big-endian.
 */
using System;

namespace Garrevik.Handy.Util
{
	/// <summary>
	/// An arbitrary-precision integer that wraps System.Numerics.BigInteger. It converts between
	/// big-endian byte arrays and the little-endian order of the wrapped type, and keeps mod
	/// results non-negative. Every operation returns a new instance, and the wrapped value is never
	/// changed.
	/// </summary>
	public class BigInteger
	{
		public static readonly BigInteger ZERO = new BigInteger(System.Numerics.BigInteger.Zero);

		private readonly System.Numerics.BigInteger value;

		private BigInteger(System.Numerics.BigInteger value)
		{
			this.value = value;
		}

		public BigInteger(string value) : this(System.Numerics.BigInteger.Parse(value))
		{
		}

		/// <summary>A number from its sign (-1, 0, 1) and its big-endian magnitude.</summary>
		public BigInteger(int signum, byte[] magnitude)
		{
			// The extra top byte stays zero so that the reversed array reads as non-negative. For
			// example, magnitude {0x80} becomes {0x80, 0x00}, which is 128 and not -128.
			byte[] le = new byte[magnitude.Length + 1];
			for (int i = 0; i < magnitude.Length; i++)
				le[i] = magnitude[magnitude.Length - 1 - i];
			value = new System.Numerics.BigInteger(le);
			if (signum < 0)
				value = -value;
			else if (signum == 0)
				value = System.Numerics.BigInteger.Zero;
		}

		public BigInteger mod(BigInteger m)
		{
			System.Numerics.BigInteger r = value % m.value;
			// % keeps the dividend's sign, so a negative remainder is moved up by m: -7 mod 5
			// gives -2, then -2 + 5 = 3.
			return new BigInteger(r.Sign < 0 ? r + m.value : r);
		}

		public BigInteger modPow(BigInteger exponent, BigInteger m)
		{
			// The base is reduced with mod first, so a negative base is handled too.
			return new BigInteger(System.Numerics.BigInteger.ModPow(mod(m).value, exponent.value, m.value));
		}

		public BigInteger[] divideAndRemainder(BigInteger divisor)
		{
			System.Numerics.BigInteger remainder;
			System.Numerics.BigInteger quotient = System.Numerics.BigInteger.DivRem(value, divisor.value, out remainder);
			return new BigInteger[] { new BigInteger(quotient), new BigInteger(remainder) };
		}

		public int intValue()
		{
			return (int)(value & uint.MaxValue);
		}

		public int signum()
		{
			return value.Sign;
		}

		/// <summary>The two's-complement big-endian bytes, with the fewest bytes that hold the sign.</summary>
		public byte[] toByteArray()
		{
			byte[] bytes = value.ToByteArray();
			// ToByteArray is little-endian, so the bytes are reversed into big-endian order.
			Array.Reverse(bytes);
			return bytes;
		}

		public override bool Equals(object obj)
		{
			BigInteger other = obj as BigInteger;
			return other != null && value.Equals(other.value);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
