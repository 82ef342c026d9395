/*
 * Stand-in for the device's identity (a device property on the handheld): a stable id of this
 * machine, from /etc/machine-id where there is one, else the machine's name.
 */
using System;
using System.IO;

namespace Garrevik.Handy.Util
{
	public class DeviceInfo
	{
		public static string GetDeviceID()
		{
			const string machineId = "/etc/machine-id";
			return File.Exists(machineId) ? File.ReadAllText(machineId).Trim() : Environment.MachineName;
		}
	}
}
