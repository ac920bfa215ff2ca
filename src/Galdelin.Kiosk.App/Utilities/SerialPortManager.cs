/*
 * Keeps track of which serial ports device drivers have claimed, so that two devices never probe
 * the same port. The claimed names live in one static list guarded by a single lock. Drivers call
 * ReservePort before probing and ReleasePort afterwards, and IsPortAvailable only checks.
 * AvaliablePorts offers either the single fixed port or the detected ports that are not reserved.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;

namespace Utilities
{
	public static class SerialPortManager
	{
		/// <summary>
		/// Holds exact names; every read and write takes Locker.
		/// </summary>
		private static readonly List<string> ReservedPorts = new List<string>();

		private static readonly object Locker = new object();
		/// <summary>
		/// "-1", "NullPort", null or empty all mean no port is pinned.
		/// </summary>
		public static string FixedComPort{ get; set; }

		public static string[] AvaliablePorts
		{
			get
			{
				lock (Locker)
				{
					// A pinned port is returned even if it is reserved or was not detected.
					if (FixedComPort != "-1" && FixedComPort != "NullPort" && !string.IsNullOrEmpty(FixedComPort))
						return new[] { FixedComPort };
					
					// If ports 2, 0 and 1 are detected and 1 is reserved, the result is 0 then 2.
					// Sorting is by string, so "COM10" comes before "COM2".
					return PortList.Except(ReservedPorts).OrderBy(o => o).ToArray();
				}
			}
		}

		public static bool VirtualPortsSecurityEnabled
		{
			get
			{
				return false;
			}
		}

		public static IEnumerable<string> PortList
		{
			get
			{
				if (!VirtualPortsSecurityEnabled)
					return AllPorts;
				return PhysicalPorts;
			}
		}

		public static IEnumerable<string> AllPorts
		{
			get
			{
				return GetComPortsInfoUnsafe();
			}
		}

		public static IEnumerable<string> PhysicalPorts
		{
			get
			{
				return GetComPortsInfoUnsafe();
			}
		}

		/// <summary>
		/// Резервирует порт, чтобы несколько устройств последовательно не запрашивало режим конфигурации.
		/// </summary>
		/// <param name="portName">Имя зарезервированного порта.</param>
		/// <returns>True в случае успешного резервирования.</returns>
		public static bool ReservePort(string portName)
		{
			lock (Locker)
			{
				// Checking and adding under one lock means that only one of two concurrent callers
				// can win the same port.
				if (portName == null || ReservedPorts.Contains(portName))
					return false;
				ReservedPorts.Add(portName);
				return true;
			}
		}

		public static bool IsPortAvailable(string portName)
		{
			lock (Locker)
			{
				// A null name is reported as available.
				if (portName == null)
					return true;
				return !ReservedPorts.Contains(portName);
			}
		}

		public static bool ReleasePort(string portName)
		{
			lock (Locker)
			{
				if (portName == null || !ReservedPorts.Contains(portName))
					return false;
				ReservedPorts.Remove(portName);
				return true;
			}
		}

		private static IEnumerable<string> GetComPortsInfoUnsafe()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				// On Linux only /dev/ttyS entries are kept, so "/dev/ttyUSB0" is dropped.
				return ComPortInfo.GetComPortsInfoSafe()?.Where(x => x.Contains("/dev/ttyS"));
			}
			else
			{
				return ComPortInfo.GetComPortsInfoUnsafe();
			}
		}
	}
}
