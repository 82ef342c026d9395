/*
 * Maps code offsets to source line numbers, read from a compact binary stream. The stream holds a
 * two-byte big-endian entry count, followed by entries of one line byte and two offset bytes. Each
 * entry is a delta, adjusted on read and added to the previous entry's value. getLineNumber then
 * searches the accumulated offsets to find the line for a given offset.
 */
using System;
using System.IO;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Lisp
{

	public class DebugInfo
	{
		private short[] lines	= null;
		private int[]   offsets = null;

		private DebugInfo( Stream stream )
		{
			load( stream );
		}

		/// <summary>
		/// Loads the contents of the supplied input stream as a new debug info structure
		/// </summary>
		private void load( Stream stream )
		{
			try
			{
				int hi = stream.ReadByte();
				int lo = stream.ReadByte();
				int size  = (hi << 8) | lo;
				// At end of stream both bytes read as -1, which combine to -1, so an empty stream
				// is rejected here just like a count of 0.
				if (size <= 0 )
				{
					throw new Exception("size can't be :" + size);
				}
				lines 	= new short[size];
				offsets = new int [size];

				int prevLineNumber = 0;
				int prevOffset = 0;

				for ( int i = 0; i < size; ++i )
				{
					int lineNumber  = readLineNumber( stream );
					int offset      = readOffset( stream );

					if ( lineNumber < 0 || offset < 0 )
					{
						throw new Exception( "Error in debug info" );
					}

					lines[i]    = (short) (lineNumber + prevLineNumber);
					prevLineNumber = lines[i];
				
					offsets[i]  = offset + prevOffset;
					prevOffset = offsets[i];
				}
			}
			catch (IOException e)
			{
				Logger.Error(e);
			}
			finally
			{
				// The stream is closed on every path, so the caller must not reuse it.
				stream.Close();
			}
		}

		/// <summary>
		/// Reads the next line number from the supplied input stream.<br>
		/// The result is ranged within [0, 254]
		/// </summary>
		private int readLineNumber( Stream stream )
		{
			try
			{
				int c = stream.ReadByte();

				// A stored byte b becomes (b + 1) % 255, so 0 reads as 1, 254 reads as 0, and 255
				// reads as 1.
				return c == -1? -1: (c + 1) % 255;
			}
			catch (IOException e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Reads the next offset from the supplied input stream.<br>
		/// The result is ranged within [0, 65534]
		/// </summary>
		private int readOffset( Stream stream )
		{
			try
			{
				int h = stream.ReadByte();
				int l = stream.ReadByte();

				// The bytes 0x01 and 0x00 give (256 + 1) % 65535 = 257.
				return (h < 0 || l < 0 )? -1: ((h << 8) + l + 1) % 65535;
			}
			catch (IOException e)
			{
				throw e;
			}
		}

		public int getLineNumber( int key )
		{
			try			
			{
				// A key at or past the last offset maps to the last line without a search.
				if ( key >= offsets[offsets.Length-1])
				{
					return lines[lines.Length-1];
				}

				int begin = 0;
				int end = offsets.Length-1;


				int mid = -1;
				int currentCycle = offsets.Length;
				while ( currentCycle > 1 )
				{
					// With offsets 0, 10, 20 and key 15, begin moves to 1 and stays there, so the
					// line recorded for offset 10 is returned.
					mid = ( begin + end ) >> 1;
					currentCycle = end - begin;
					int item = offsets[mid];
					
					if ( item > key )
					{
						end = mid;
					}
					else if ( item < key )
					{
						begin = mid;
					}
					else
					{
						break;
					}
					if (currentCycle < 0)
					{
						Logger.Error("something wrong...");
						break;
					}
				}
				return lines[mid];
			}
			catch
			{
				// Any failure yields -1, for example arrays left null when loading stopped on an
				// IOException.
				return -1;
			}



		}
		
		public static DebugInfo readFromStream( Stream stream )
		{
			return new DebugInfo( stream );
		}	}
}
