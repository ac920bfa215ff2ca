/*
 * Maps the PaymentNotifications table: a receipt to deliver for a payment to a recipient by the
 * given channel, kept until it is sent.
 */
using Galdelin.Kiosk.Data.Enums;
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Payments;

public class PaymentNotification
{
    [Key]
    public long Id { get; set; }

    public long PayId { get; set; }

    public NotificationType NotifyBy { get; set; }

    public int ContentType { get; set; }

    public string? Recipient { get; set; }

    public string? Message { get; set; }

    public long? BatchId { get; set; }

    public DateTime? SendDate { get; set; }
}
