// Stands in for Xamarin.Mac's SystemConfiguration.NetworkReachability: the network is always reported reachable.
using System;
using System.Net;

namespace SystemConfiguration
{
	[Flags]
	public enum NetworkReachabilityFlags
	{
		TransientConnection = 1,
		Reachable = 2,
	}

	public enum StatusCode
	{
		OK = 0,
	}

	public class NetworkReachability : IDisposable
	{
		public delegate void Notification(NetworkReachabilityFlags flags);

		Notification notification;

		public NetworkReachability(IPAddress localAddress, IPAddress remoteAddress) { }

		public StatusCode SetNotification(Notification callback)
		{
			notification = callback;
			return StatusCode.OK;
		}

		// Scheduled on the run loop, the callback hears the current state once.
		public bool Schedule()
		{
			notification?.Invoke(NetworkReachabilityFlags.Reachable);
			return true;
		}

		public void Dispose() { }
	}
}
