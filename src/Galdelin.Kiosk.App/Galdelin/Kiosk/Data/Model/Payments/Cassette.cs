/*
 * Maps the Cassettes table: a cassette's open and optional close dates, capacity, closer id, send
 * times and an external id of up to 64 characters. Its Bills are stored, while PayoutBills and
 * BillMoveHistory are in-memory lists only.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galdelin.Kiosk.Data.Model.Payouts;

namespace Galdelin.Kiosk.Data.Model.Payments;

[Table("Cassettes")]
public class Cassette
{
    /// <summary> Внутренний идентификатор в БД </summary>
    [Key]
    public long Id { get; set; }

    public DateTime OpenDate { get; set; }

    public DateTime? CloseDate { get; set; }
    public int Capacity { get; set; }
    public int? ClosedById { get; set; }
    public DateTime? OpenSendDate { get; set; }
    public DateTime? CloseSendDate { get; set; }
    public bool? IsPartialEncashment { get; set; }

    [MaxLength(64)]
    public string? ExternalId { get; set; }
    public List<Bill>? Bills { get; set; }

    [NotMapped]
    public List<Bill>? PayoutBills { get; set; }

    [NotMapped]
    public List<PayoutBillsMoveHistory>? BillMoveHistory { get; set; }
}
