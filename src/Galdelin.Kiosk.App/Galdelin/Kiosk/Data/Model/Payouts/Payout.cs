/*
 * Maps the Payouts table: one cash payout for a service with its requested and dispensed amounts,
 * an optional cassette, open, close and send times, and the bills involved.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payouts;

[Table("Payouts")]
public class Payout
{
    /// <summary> Идентификатор записи </summary>
    [Key]
    public long Id { get; set; }
    public DateTime? TimeOpened { get; set; }
    public PayoutStatusCodes PayoutSatusCode { get; set; }
    public int ServiceId { get; set; }
    public string? Properties { get; set; }
    public long? NcpId { get; set; }
    /// <summary>
    /// Kept apart from DispensedAmount, so a payout of 5000 with 3000 dispensed records both
    /// figures.
    /// </summary>
    public decimal PayoutAmount { get; set; }
    public decimal DispensedAmount { get; set; }
    public long? CassetteId { get; set; }
    [ForeignKey("CassetteId")]
    public Cassette? Cassette { get; set; }
    public DateTime? TimeClosed { get; set; }
    public DateTime? TimeSent { get; set; }
    /// <summary>
    /// Bills point back to a payout through Bill.PayoutId.
    /// </summary>
    public List<Bill>? PayoutBills { get; set; }
}
