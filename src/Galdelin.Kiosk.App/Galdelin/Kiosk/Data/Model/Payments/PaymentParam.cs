/*
 * Maps the PaymentParams table: one named value of a payment, such as its printed check.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payments;

public class PaymentParam
{
    [Key]
    public long Id { get; set; }

    public long PaymentId { get; set; }
    [ForeignKey("PaymentId")]
    public Payment Payment { get; set; } = null!;

    public string Name { get; set; } = null!;

    public string? Value { get; set; }
}
