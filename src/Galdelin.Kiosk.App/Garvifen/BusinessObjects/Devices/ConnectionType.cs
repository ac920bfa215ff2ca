/*
 * Device connection kinds: USB (1) or TCP/IP (2), with no member for 0.
 */
namespace Garvifen.BusinessObjects.Devices
{
    public enum ConnectionType
    {
        /// <summary>
        /// Подключение по USB
        /// </summary>
        USB = 1,

        /// <summary>
        /// Подключение по TCP/IP
        /// </summary>
        TCP_IP = 2,

        // Other names the callers use for the members above.
        TCP = TCP_IP,
        Tcp = TCP_IP,
        TcpIp = TCP_IP
    }
}
