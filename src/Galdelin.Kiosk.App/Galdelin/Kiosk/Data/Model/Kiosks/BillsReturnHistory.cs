/*
 * Maps the BillsReturnHistory table: a bill handed back to the customer, from which cassette and
 * payment, kept until it is sent.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class BillsReturnHistory
{
    [Key]
    public long Id { get; set; }

    public decimal? Denomination { get; set; }

    public DateTime ReturnedAt { get; set; }

    public long CassId { get; set; }

    public long? PayId { get; set; }

    public DateTime? TimeSent { get; set; }
}
