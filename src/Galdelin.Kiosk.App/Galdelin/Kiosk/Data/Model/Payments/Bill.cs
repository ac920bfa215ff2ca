/*
 * Maps the Bills table: one banknote with its denomination, stacking time, type and payout state.
 * Every bill belongs to one currency, cassette, payment and partial encashment. It may also belong
 * to a payout, and Cassette and Payout list bills from their side. BillsCount is never stored and
 * exists only in memory.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Encashments;
using Galdelin.Kiosk.Data.Model.Payouts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payments;

[Table("Bills")]
public class Bill
{
    /// <summary> Идентификатор в БД </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public decimal Denomination { get; set; }

    /// <summary> Момент принятия купюры купюроприемником</summary>
    public DateTime TimeStacked { get; set; }

    /// <summary>Количество неудачных попыток приема </summary>
    public int? UnsuccessfulTries { get; set; }

    public bool? Fake { get; set; }

    /// <summary> Описывает, где хранится купюра - депозитная или рабочая (для платежа возврат) </summary>
    public BillType Type { get; set; }

    public bool? IsInPayout { get; set; }
    /// <summary>
    /// Has no navigation, so the referenced bill must be loaded by this id.
    /// </summary>
    public int? ParentBillId { get; set; }
    public DateTime? PayoutTime { get; set; }
    public DateTime? EncashmentTime { get; set; }

    public int CurrencyId { get; set; }
    [ForeignKey("CurrencyId")]
    public Currency Currency { get; set; } = null!;

    public long CassetteId { get; set; }
    [ForeignKey("CassetteId")]
    public Cassette Cassette { get; set; } = null!;

    public long PaymentId { get; set; }
    [ForeignKey("PaymentId")]
    public Payment Payment { get; set; } = null!;

    /// <summary>
    /// Nullable, unlike PaymentId and CassetteId, so a bill need not take part in any payout.
    /// </summary>
    public long? PayoutId { get; set; }
    [ForeignKey("PayoutId")]
    public Payout? Payout { get; set; }

    public long PartialEncashmentId { get; set; }
    [ForeignKey("PartialEncashmentId")]
    public PartialEncashment PartialEncashment { get; set; } = null!;

    /// <summary>
    /// Not stored, because NotMapped excludes it; holds a count set by code that groups bills, and
    /// stays zero otherwise.
    /// </summary>
    [NotMapped]
    public int BillsCount { get; set; }
}
