/*
 * SocketFactory with no overrides, so createSocket yields the base class's null.
 */
using Garrevik.Handy.Net.GSL;

namespace Garrevik.Handy.Net
{
	public class DefaultSocketFactory : SocketFactory
	{
		public DefaultSocketFactory(): base()
		{}
	}
}
