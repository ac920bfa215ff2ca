/*
 * Maps the BillAcceptInfos table: per denomination, whether bills may be accepted, when the row
 * was added and an optional flag for keeping them in payout.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payments;

[Table("BillAcceptInfos")]
public class BillAcceptInfo
{
    [Key]
    public int Id { get; set; }

    [Required]
    public decimal Denomination { get; set; }

    [Required]
    public bool CanAccept { get; set; }

    public DateTime TimeAdded { get; set; }

    public bool? SaveInPayout { get; set; }
}
