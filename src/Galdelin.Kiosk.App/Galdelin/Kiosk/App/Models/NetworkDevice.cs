/*
 * Data objects for the screens about network connections. NetworkDeviceDto groups address and
 * status values, device identity values, and modem values such as signal quality, traffic and
 * operator name. All of its properties are init-only, so each instance is filled once when it is
 * built. NetworkDevicePriorityDTO pairs a named device with a priority; Id and IsActive stay
 * settable after creation, while Name and Priority are init-only.
 */

using Interfaces.Network.Enums;
using System.Net.NetworkInformation;

namespace Galdelin.Kiosk.App.Models
{
    public class NetworkDeviceDto
    {
        #region Network properties

        public string Id { get; init; }
        public string UnicastIP { get; init; }
        public IEnumerable<string> DnsAdresses { get; init; }
        public string Gateway { get; init; }
        public NetworkStatus Status { get; init; }

        #endregion

        #region Device Properties

        /// <summary>
        /// Uses the framework's NetworkInterfaceType enumeration from
        /// System.Net.NetworkInformation.
        /// </summary>
        public NetworkInterfaceType Type { get; init; }
        public string FullName { get; init; }
        public string SerialNumber { get; init; }
        public string Description { get; init; }
        public string Info { get; init; }
        public string Name { get; init; }

        #endregion

        #region GSM Properties

        public string Balance { get; init; }
        public string PhoneNumber { get; init; }
        public uint SignalQuality { get; init; }
        public string LocationData { get; init; }
        public ulong CurrentTrafficUsage { get; init; }
        public string OperatorName { get; init; }
        public string EMEI { get; init; }
        public string IMSI { get; init; }
        public string Mode { get; init; }
        public string AttachedPort { get; init; }

        #endregion
    }

    public class NetworkDevicePriorityDTO
    {
        public int Id { get; set; }
        public string Name { get; init; }
        public int Priority { get; init; }
        public bool IsActive { get; set; }
    }
}
