/*
 * The part of the kiosk that asks for receiving payments to be enabled or disabled. The
 * publishers name their module Connection, NetworkServer or PaymentModule; those names stand for
 * the Network and Payments modules that the payments receiver tells apart.
 */
namespace Galdelin.Kiosk.Common
{
    public enum NotificationModuleType
    {
        Network,
        Server,
        Payments,
        Database,
        Connection = Network,
        NetworkServer = Network,
        PaymentModule = Payments
    }
}
