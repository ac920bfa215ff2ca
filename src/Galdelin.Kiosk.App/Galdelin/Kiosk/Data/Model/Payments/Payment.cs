/*
 * Maps the Payments table: one customer payment for a service with its amounts, open, close and
 * send times, status, the cassette it was paid into, its bills and parameters, and an optional
 * parent payment for split payments.
 */
using Galdelin.Kiosk.Data.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payments;

public class Payment
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long Id { get; set; }

    public int ServiceId { get; set; }

    public int PaymentMethod { get; set; }

    public string? Properties { get; set; }

    public decimal CashAmount { get; set; }

    public decimal PayAmount { get; set; }

    public decimal CommAmount { get; set; }

    public decimal? RequestedAmount { get; set; }

    public int? CommissionId { get; set; }

    public DateTime OpenDate { get; set; }

    public DateTime? CloseDate { get; set; }

    public DateTime? SendDate { get; set; }

    public PaymentStatus? Status { get; set; }

    public string? Description { get; set; }

    public string? Sign { get; set; }

    public long? NcpId { get; set; }

    public string? Receipt { get; set; }

    public int? PaymentSystemId { get; set; }

    public PaymentSource PaymentSource { get; set; }

    [MaxLength(64)]
    public string? ExternalId { get; set; }

    public long? CassetteId { get; set; }
    [ForeignKey("CassetteId")]
    public Cassette? Cassette { get; set; }

    public long? ParenveldeNixId { get; set; }
    [ForeignKey("ParenveldeNixId")]
    public Payment? ParenveldeNix { get; set; }

    public List<Bill> Bills { get; set; } = new();

    public List<PaymentParam> Params { get; set; } = new();
}
