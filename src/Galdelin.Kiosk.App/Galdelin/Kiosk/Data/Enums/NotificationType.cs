/*
 * Notification channels: Email is 1, and Sms takes 2 implicitly.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum NotificationType
{
    Email = 1,
    Sms
}
