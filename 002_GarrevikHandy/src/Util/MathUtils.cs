/*
 * Fits a byte array into a fixed length while keeping its rightmost bytes.
 */
using System;

namespace Garrevik.Handy.Util
{
	public class MathUtils
	{
		private MathUtils()
		{}

		/// <summary>
		/// [1,2] with size 4 gives [0,0,1,2]. [1,2,3] with size 2 gives [2,3].
		/// </summary>
		public static byte[] alignArray(byte[] arr, int size)
		{
			byte[] aligned = new byte[size];
			int srcPos = size - arr.Length < 0 ? arr.Length- size : 0;
			int destPos = size - arr.Length < 0 ? 0 : size - arr.Length;
			int len = size - arr.Length < 0 ? size : arr.Length;
			Array.Copy(arr, srcPos, aligned, destPos, len);
			return aligned;
		}

	}


}
