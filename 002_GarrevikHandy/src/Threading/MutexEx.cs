/*
 * A named mutex shared between the client's processes, guarding the settings files.
 */
using System;
using System.Threading;

namespace Garrevik.Handy.Threading
{
	public class MutexEx
	{
		private readonly Mutex mutex;

		public MutexEx(bool initiallyOwned, string name)
		{
			mutex = new Mutex(initiallyOwned, name);
		}

		public bool WaitOne(int millisecondsTimeout, bool exitContext)
		{
			try
			{
				return mutex.WaitOne(millisecondsTimeout, exitContext);
			}
			catch (AbandonedMutexException)
			{
				return true;
			}
		}

		public void ReleaseMutex()
		{
			mutex.ReleaseMutex();
		}
	}
}
