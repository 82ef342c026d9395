/*
 * Tracks network availability through a process-wide singleton. A background thread checks the
 * host's first DNS address every Interval seconds and raises NetworkConnected only when the system
 * state changes. The reported state is the system state combined with a user-set flag.
 * getInstance(int) must run before getInstance(), and the handler it attaches forwards each change
 * to the registered listeners, either by a direct ChangeState call or by a window message.
 */
using System;
using System.Net;
using Microsoft.WindowsCE.Forms;
using static Garrevik.Handy.Win32.Win32Window;


namespace Garrevik.Handy.Net
{
	/// <summary>
	/// EventHandlers are not thread safe.
	/// </summary>
	public sealed class NetworkManager : IDisposable
	{
		private const int WM_USER = 0x0400;
		public const int WM_CHANGE_STATUS  = 6025;
		
		private IPAddress			_ipAddress;
		private System.Threading.Thread	_thread;

		private bool				userIsConnected;
		private bool				systemIsConnected;
		private bool				isConnected;

		/// <summary>
		/// The user flag starts true, so the initial state follows the system check alone.
		/// </summary>
		private void initState()
		{
			userIsConnected=true;
			systemIsConnected=SystemIsConnected();
			isConnected=userIsConnected&&systemIsConnected;
		}


		public static NetworkManager getInstance()
		{
			if (manager==null)
			{
				throw new Exception("Manager not initialized");
			}
			return manager;
		}

		public static NetworkManager getInstance(int interval)
		{
			if (manager==null)
			{
				manager=new NetworkManager(true,interval);
				manager.NetworkConnected+=new NetworkConnectedEventHandler(manager_NetworkConnected);
				manager.EnableRaisingEvents=true;
			}

			return manager;
		}

		private bool	_notify = false;
		private bool	_isRunning = false;
		private int		_interval = 10;

		private System.Collections.ArrayList listeners=new System.Collections.ArrayList();

		
		private NetworkManager(bool enableEvents, int interval)
		{
			initState();
			this.Interval = interval;
			this.EnableRaisingEvents = enableEvents;
		}

		
		public bool EnableRaisingEvents
		{
			get
			{
				return _notify;
			}
			set
			{
				_notify	= value;
				if (_notify)
				{
					// check if thread is running after first creation.
					SetUpNotification(); 
				}
			}
		}

		public int Interval
		{
			get
			{
				return _interval;
			}
			set
			{
				_interval = value;
			}
		}

		public IPAddress IPAddress
		{
			get
			{
				return _ipAddress;
			}
		}

		public bool IsConnected
		{
			get
			{
				return isConnected;
			}
			set
			{
				userIsConnected=value;
				// isConnected is recomputed only when NetworkConnected has a subscriber; otherwise
				// only the user flag changes.
				if (NetworkConnected!=null)
				{
					isConnected=value&&systemIsConnected;
					NetworkConnected(this, new NetworkEventArgs(isConnected));
				}
			}
		}

		#region IDisposable Members
		void IDisposable.Dispose()
		{
			// Stops the polling loop, then blocks until the thread clears _isRunning. Interval is
			// in seconds and the thread finishes its current sleep first, so with Interval 10 this
			// can take about 10 seconds.
			this.EnableRaisingEvents = false;
			// wait for the backround thread to signal it has quit..
			while(_isRunning)
			{
				System.Threading.Thread.Sleep(250);
			}
		}
		#endregion

		public event NetworkConnectedEventHandler NetworkConnected;
		

		public delegate void NetworkConnectedEventHandler(object sender, EventArgs e);

		public void addListener(INetworkStatusListener listener)
		{
			listeners.Add(listener);
		}

		public void removeListener(INetworkStatusListener listener)
		{
			listeners.Remove(listener);
		}

		private bool SystemIsConnected()
		{
			try 
			{
				string hostName = Dns.GetHostName ();
				IPHostEntry hostEntry = Dns.GetHostByName (hostName);
				string checkIPAddress=hostEntry.AddressList [0].ToString();
				systemIsConnected=checkIPAddress!=IPAddress.Parse("127.0.0.1").ToString();
				_ipAddress=IPAddress.Parse(checkIPAddress);
			}
			catch (Exception)
			{
				systemIsConnected=false;
			}
			return systemIsConnected;
		}

		
		private void SetUpNotification()
		{
			// _isRunning is set by the thread itself, so it stays false until the new thread has
			// begun running.
			if (!_isRunning)
			{
				_thread = new System.Threading.Thread(new System.Threading.ThreadStart(StartBackground));
				_thread.Start();
			}
		}

		private void StartBackground()
		{
			_isRunning = true;
			while (_notify)
			{
				// SystemIsConnected also updates systemIsConnected, so each transition is reported
				// once.
				if (systemIsConnected)
				{
					if (!SystemIsConnected())
						OnNetworkConnected(false);
				}
				else
				{
					if (SystemIsConnected())
						OnNetworkConnected(true);
				}
				if (_notify)
					System.Threading.Thread.Sleep(_interval*1000); // Wait
			}
			
			_isRunning = false;
		}


		private void OnNetworkConnected(bool systemConnected)
		{
			if (NetworkConnected != null)
			{
				isConnected=systemConnected && userIsConnected;
				NetworkConnected(this, new NetworkEventArgs(isConnected));
			}
		}

		private static NetworkManager manager;

		private static void manager_NetworkConnected(object sender, EventArgs e)
		{
			NetworkEventArgs args=(NetworkEventArgs)e;
			NetworkManager manager=(NetworkManager)sender;
			bool connected=args.Connected;
			foreach (INetworkStatusListener listener in manager.listeners)
			{
				// A listener with a message window is sent WM_CHANGE_STATUS with wParam 1 when
				// connected and 0 otherwise. Any other listener gets ChangeState on whichever
				// thread raised the event: the polling thread, or the caller of the IsConnected
				// setter.
				MessageWindow window=listener.GetMessageWindow();
				
				if (window==null)
				{
					listener.ChangeState(connected);
				}
				else
				{
					IntPtr hwnd = window.Hwnd; 
					int flag=0;
					if (connected)
						flag=1;
					SendMessage(hwnd, WM_CHANGE_STATUS, flag, 0);
				}
			}
			
		}
	}
}
