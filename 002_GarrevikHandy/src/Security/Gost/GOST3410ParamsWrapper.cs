/*
 * Adapts a core GOST3410Params object, the p, q, a triple used by the non-elliptic key and
 * signature classes, to the AlgParamSpec type so the factory and KeyFactory can dispatch on it.
 * Besides plain delegation, it knows one fixed parameter set stored in three byte tables. isLegacy
 * recognises that set and getLegacy returns it as a shared wrapper. The wrapper keeps no state
 * beyond the wrapped object and the static cache, so two wrappers compare equal when their wrapped
 * parameters do.
 */
using System;
using Garrevik.Security.Core;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Security.Gost
{
	public class GOST3410ParamsWrapper : AlgParamSpec
	{
		/// <summary>
		/// The p value of the fixed parameter set, 128 bytes long. getLegacy passes it as the p
		/// argument, and isLegacy compares every wrapped p against it. The field is static and
		/// readonly, but readonly fixes only the reference, not the contents. No code in this class
		/// may write into the array, because later isLegacy checks would then compare against the
		/// altered bytes.
		/// </summary>
		private static readonly byte[] LEGACY_P = new byte[]{(byte) (0xD5), (byte) (0x00), (byte) (0x11), (byte) (0x68), 
	                                                       (byte) (0xF2), (byte) (0x7F), (byte) (0x1E), (byte) (0x4B), 
	                                                       (byte) (0xB7), (byte) (0xB6), (byte) (0x37), (byte) (0x06), 
	                                                       (byte) (0xB0), (byte) (0x65), (byte) (0x10), (byte) (0x59), 
	                                                       (byte) (0xB6), (byte) (0x4C), (byte) (0x35), (byte) (0x04), 
	                                                       (byte) (0xE1), (byte) (0x2B), (byte) (0x35), (byte) (0xC7), 
	                                                       (byte) (0xF6), (byte) (0xC2), (byte) (0x59), (byte) (0x62), 
	                                                       (byte) (0xDA), (byte) (0xD1), (byte) (0x4C), (byte) (0xA3), 
	                                                       (byte) (0x76), (byte) (0x17), (byte) (0xEB), (byte) (0xB4), 
	                                                       (byte) (0xA7), (byte) (0x0F), (byte) (0x8B), (byte) (0xD6), 
	                                                       (byte) (0xD0), (byte) (0x6C), (byte) (0x5A), (byte) (0x02), 
	                                                       (byte) (0x86), (byte) (0xE8), (byte) (0xBA), (byte) (0x85), 
	                                                       (byte) (0x69), (byte) (0x51), (byte) (0x6B), (byte) (0x36), 
	                                                       (byte) (0x7D), (byte) (0xE0), (byte) (0x35), (byte) (0xBF), 
	                                                       (byte) (0x5F), (byte) (0x80), (byte) (0xE7), (byte) (0x64), 
	                                                       (byte) (0x21), (byte) (0xCD), (byte) (0xEC), (byte) (0x2D), 
	                                                       (byte) (0xDC), (byte) (0xD0), (byte) (0x96), (byte) (0x7D), 
	                                                       (byte) (0xA4), (byte) (0x78), (byte) (0x44), (byte) (0x2C), 
	                                                       (byte) (0x32), (byte) (0x53), (byte) (0xA6), (byte) (0x57), 
	                                                       (byte) (0xA8), (byte) (0x32), (byte) (0x14), (byte) (0x82), 
	                                                       (byte) (0x14), (byte) (0x92), (byte) (0xCD), (byte) (0xCC), 
	                                                       (byte) (0x47), (byte) (0xF6), (byte) (0x51), (byte) (0x3A), 
	                                                       (byte) (0xAC), (byte) (0x58), (byte) (0xE6), (byte) (0xE3), 
	                                                       (byte) (0x7A), (byte) (0x4B), (byte) (0xD0), (byte) (0x0A), 
	                                                       (byte) (0x4C), (byte) (0xD2), (byte) (0x87), (byte) (0xA9), 
	                                                       (byte) (0x38), (byte) (0xA7), (byte) (0xE2), (byte) (0x7D), 
	                                                       (byte) (0x67), (byte) (0x97), (byte) (0xED), (byte) (0xFB), 
	                                                       (byte) (0x5D), (byte) (0x6F), (byte) (0xAC), (byte) (0x1A), 
	                                                       (byte) (0xE6), (byte) (0xF4), (byte) (0xF3), (byte) (0x99), 
	                                                       (byte) (0x9A), (byte) (0x9B), (byte) (0x8B), (byte) (0xE0), 
	                                                       (byte) (0x09), (byte) (0xAC), (byte) (0x7C), (byte) (0x57), 
	                                                       (byte) (0x6A), (byte) (0x11), (byte) (0x55), (byte) (0x3D)};
		
		/// <summary>
		/// The q value of the same set, 32 bytes long, a quarter of the length of the p and a
		/// tables. It is used the same way as LEGACY_P, as getLegacy's q argument and in isLegacy's
		/// second comparison.
		/// </summary>
		private static readonly byte[] LEGACY_Q = new byte[]{(byte) (0x84), (byte) (0x39), (byte) (0x41), (byte) (0x5D), 
	                                                       (byte) (0xED), (byte) (0xC0), (byte) (0x3F), (byte) (0x28), 
	                                                       (byte) (0x81), (byte) (0x3F), (byte) (0x2A), (byte) (0x0B), 
	                                                       (byte) (0xEC), (byte) (0x76), (byte) (0x11), (byte) (0x22), 
	                                                       (byte) (0x13), (byte) (0xD9), (byte) (0x1C), (byte) (0xC7), 
	                                                       (byte) (0x1D), (byte) (0x55), (byte) (0x28), (byte) (0xED), 
	                                                       (byte) (0x06), (byte) (0x92), (byte) (0x2D), (byte) (0xB6), 
	                                                       (byte) (0x42), (byte) (0xF8), (byte) (0x44), (byte) (0xC5)};
		
		/// <summary>
		/// The a value of the same set, 128 bytes long like LEGACY_P. It is getLegacy's third
		/// argument and isLegacy's last comparison.
		/// </summary>
		private static readonly byte[] LEGACY_A = new byte[]{(byte) (0x6F), (byte) (0xC0), (byte) (0x16), (byte) (0xE9), 
	                                                       (byte) (0x8B), (byte) (0x60), (byte) (0x3D), (byte) (0x6C), 
	                                                       (byte) (0xC9), (byte) (0x89), (byte) (0x60), (byte) (0x3D), 
	                                                       (byte) (0xC8), (byte) (0x38), (byte) (0xFC), (byte) (0x9B), 
	                                                       (byte) (0x9E), (byte) (0x8D), (byte) (0x04), (byte) (0xFF), 
	                                                       (byte) (0xA1), (byte) (0x9B), (byte) (0x0E), (byte) (0xFC), 
	                                                       (byte) (0xAE), (byte) (0xD3), (byte) (0x4E), (byte) (0x10), 
	                                                       (byte) (0x3E), (byte) (0xAC), (byte) (0xFA), (byte) (0x6F), 
	                                                       (byte) (0xB5), (byte) (0x69), (byte) (0xA6), (byte) (0x87), 
	                                                       (byte) (0x19), (byte) (0x00), (byte) (0x13), (byte) (0xFF), 
	                                                       (byte) (0x9D), (byte) (0x80), (byte) (0x65), (byte) (0x20), 
	                                                       (byte) (0x9C), (byte) (0xCF), (byte) (0xED), (byte) (0x7F), 
	                                                       (byte) (0xB2), (byte) (0x87), (byte) (0x34), (byte) (0x64), 
	                                                       (byte) (0xF2), (byte) (0x5F), (byte) (0x98), (byte) (0xBF), 
	                                                       (byte) (0xE1), (byte) (0x5A), (byte) (0x59), (byte) (0x95), 
	                                                       (byte) (0x38), (byte) (0xE4), (byte) (0xC9), (byte) (0xE1), 
	                                                       (byte) (0x75), (byte) (0x3C), (byte) (0xCA), (byte) (0x01), 
	                                                       (byte) (0xCA), (byte) (0x97), (byte) (0x3D), (byte) (0x4A), 
	                                                       (byte) (0xE8), (byte) (0x98), (byte) (0x77), (byte) (0x81), 
	                                                       (byte) (0xF7), (byte) (0x7F), (byte) (0xA0), (byte) (0xAC), 
	                                                       (byte) (0x2C), (byte) (0x8C), (byte) (0x40), (byte) (0x07), 
	                                                       (byte) (0x9B), (byte) (0x40), (byte) (0xED), (byte) (0x1F), 
	                                                       (byte) (0x8B), (byte) (0x57), (byte) (0x78), (byte) (0x81), 
	                                                       (byte) (0xD0), (byte) (0xD2), (byte) (0x40), (byte) (0x07), 
	                                                       (byte) (0x60), (byte) (0xD6), (byte) (0x65), (byte) (0xE0), 
	                                                       (byte) (0x63), (byte) (0x9F), (byte) (0x53), (byte) (0xF1), 
	                                                       (byte) (0x7D), (byte) (0x80), (byte) (0x5A), (byte) (0x3F), 
	                                                       (byte) (0xC7), (byte) (0xBA), (byte) (0xDB), (byte) (0xBA), 
	                                                       (byte) (0x99), (byte) (0x90), (byte) (0xED), (byte) (0xEB), 
	                                                       (byte) (0x25), (byte) (0x95), (byte) (0xB0), (byte) (0x5D), 
	                                                       (byte) (0x1D), (byte) (0xBD), (byte) (0x98), (byte) (0xD7), 
	                                                       (byte) (0x88), (byte) (0xED), (byte) (0x39), (byte) (0xCB)};
		
		/// <summary>
		/// Cached wrapper for the fixed set. It stays null until getLegacy first runs, and after
		/// that every getLegacy call returns this one object.
		/// </summary>
		private static GOST3410ParamsWrapper legacy;
		
		/// <summary>
		/// The wrapped core parameters. Every getter and Equals read through this reference, and no
		/// member reassigns it after construction.
		/// </summary>
		private GOST3410Params cryptoParams;
		
		public GOST3410ParamsWrapper(GOST3410Params cryptoParams)
		{
			this.cryptoParams = cryptoParams;
		}
		
		/// <summary>
		/// Builds the core parameters from raw arrays through GOST3410Params.GetParams in the order
		/// p, q, a. getLegacy relies on this order when it passes the three tables.
		/// </summary>
		public GOST3410ParamsWrapper(byte[] p, byte[] q, byte[] a):this(GOST3410Params.GetParams(p, q, a))
		{
		}
		
		/// <summary>
		/// Returns the wrapped object itself; KeyFactory uses it to reach the core parameters when
		/// it builds a private key.
		/// </summary>
		public GOST3410Params GetParams()
		{
			return cryptoParams;
		}
		
		/// <summary>
		/// P, Q and A are read straight from the wrapped parameters, and isLegacy compares exactly
		/// these three values.
		/// </summary>
		public byte[] GetP()
		{
			return cryptoParams.GetP();
		}
		
		public byte[] GetQ()
		{
			return cryptoParams.GetQ();
		}
		
		public byte[] GetA()
		{
			return cryptoParams.GetA();
		}
		
		public override bool Equals(System.Object obj)
		{
			// Reference identity returns true at once. An object of another type, or null, fails
			// the is test and gives false. Otherwise the result is whatever the wrapped
			// GOST3410Params.Equals returns.
			if (this == obj)
			{
				return true;
			}
			
			if (!(obj is GOST3410ParamsWrapper))
			{
				return false;
			}
			
			return cryptoParams.Equals(((GOST3410ParamsWrapper) obj).cryptoParams);
		}
		
		public bool isLegacy()
		{
			// True only when p, q and a all match their tables under Utils.Equals. The && chain
			// stops at the first mismatch, so a wrapper whose p differs never has its q or a read.
			// The curve wrapper's isLegacy always returns false, so only this class can report the
			// fixed set.
			return	Utils.Equals(cryptoParams.GetP(), LEGACY_P) && 
					Utils.Equals(cryptoParams.GetQ(), LEGACY_Q) && 
					Utils.Equals(cryptoParams.GetA(), LEGACY_A);
		}
		
		/// <summary>
		/// Builds the wrapper for the fixed set on the first call and stores it in legacy. Later
		/// calls return that cached object without rebuilding the core parameters. Nothing resets
		/// the cache, so the first object built is kept for the life of the process.
		/// </summary>
		public static GOST3410ParamsWrapper getLegacy()
		{
			if (legacy == null)
			{
				legacy = new GOST3410ParamsWrapper(LEGACY_P, LEGACY_Q, LEGACY_A);
			}
			return legacy;
		}
	}
}
