/*
 * Event data with the combined connection state; the parameterless constructor reports
 * disconnected.
 */
using System;

namespace Garrevik.Handy.Net
{
	public class NetworkEventArgs : System.EventArgs
	{
		public NetworkEventArgs()
		{
			Connected=false;
		}

		public NetworkEventArgs(bool connected)
		{
			Connected=connected;
		}


		public bool Connected;
	}
}
