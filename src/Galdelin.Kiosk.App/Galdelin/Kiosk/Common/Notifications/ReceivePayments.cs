/*
 * Published when a module's condition for receiving payments is restored or lost; the payments
 * receiver clears or raises that module's error flag.
 */
using MediatR;

namespace Galdelin.Kiosk.Common.Notifications
{
    public class EnableReceivePayments(NotificationModuleType moduleType) : INotification
    {
        public NotificationModuleType ModuleType { get; } = moduleType;
    }

    public class DisableReceivePayments(NotificationModuleType moduleType) : INotification
    {
        public NotificationModuleType ModuleType { get; } = moduleType;
    }
}
