/*
 * Wraps a network device with a priority, a connected flag and its traffic use. The IComparable
 * contract lets a list of wrappers be sorted, for example by List.Sort.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;

namespace Interfaces.Network
{
    public interface INetworkInterfaceWrapper : IComparable<INetworkInterfaceWrapper>
    {
        INetworkDevice Interface { get; }

        public int Priority { get; set; }

        public bool IsConnected { get; set; }

        ulong TrafficUsage { get; }

        /// <summary>
        /// Both calls return success as a bool and take a token with no default, so callers must
        /// pass one, even CancellationToken.None.
        /// </summary>
        Task<bool> DisconnectAsync(CancellationToken token);
        Task<bool> ConnectAsync(CancellationToken token);
    }
}
