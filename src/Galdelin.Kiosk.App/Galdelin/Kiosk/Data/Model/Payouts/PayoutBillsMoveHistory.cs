/*
 * Maps the PayoutBillsMoveHistory table: each row records how many bills of one denomination moved
 * for a cassette. It also stores the move type, the last partial encashment id, an update time and
 * a send time.
 */
using Galdelin.Kiosk.Data.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payouts;

[Table("PayoutBillsMoveHistory")]
public class PayoutBillsMoveHistory
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// Plain cassette id with no navigation, so the cassette must be loaded by this id.
    /// </summary>
    [Required]
    public long CassId { get; set; }
    public decimal Denomination { get; set; }
    public int Count { get; set; }
    public long LastPartialEncashmentId { get; set; }

    public BillMoveType MoveTypeId { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? TimeSend { get; set; }
}
