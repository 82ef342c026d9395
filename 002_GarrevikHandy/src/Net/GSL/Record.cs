/*
 * Record framing sizes; BUFFER_SIZE is LENGTH_SIZE + DATA_SIZE + MAC_SIZE (2+32764+4).
 */
namespace Garrevik.Handy.Net.GSL
{
	public class Record
	{
		public const int MAC_SIZE = 4;
		public const int LENGTH_SIZE = 2;
		public const int DATA_SIZE = 32764;
		public const int BUFFER_SIZE = 32770;
	}
}
