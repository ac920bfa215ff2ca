/*
 * Flags for notification content: Payment | Ticket is 3, and no member stands for 0.
 */
using System.Runtime.Serialization;

namespace Galdelin.Kiosk.Data.Enums;

[DataContract(Name = "NotificationContentType", Namespace = "")]
[Flags]
public enum NotificationContentType
{
    [EnumMember]
    Payment = 1,
    [EnumMember]
    Ticket = 2
}
