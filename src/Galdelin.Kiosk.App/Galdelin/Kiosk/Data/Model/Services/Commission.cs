/*
 * Maps the Commissions table: one commission rule for a service. Each rule is bounded by optional
 * date, time and amount ranges, and carries rate, fixed sum, min and max values, rounding settings
 * and a payment method.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("Commissions")]
public class Commission
{
    [Key]
    public long Id { get; set; }

    /// <summary>
    /// Nullable, so a rule may exist without a server-side id.
    /// </summary>
    public long? ServerCommId { get; set; }

    public int ServiceId { get; set; }
    [ForeignKey("ServiceId")]
    public Service Service { get; set; } = null!;

    public DateTime? DateFrom { get; set; }

    public DateTime? DateTo { get; set; }

    public DateTime? TimeFrom { get; set; }

    public DateTime? TimeTo { get; set; }

    /// <summary>
    /// Either amount bound may be null, leaving that side of the range open.
    /// </summary>
    public decimal? AmountFrom { get; set; }

    public decimal? AmountTo { get; set; }

    public decimal? Rate { get; set; }

    public decimal? Sum { get; set; }

    public decimal? Min { get; set; }

    public decimal? Max { get; set; }

    public bool? RoundLeft { get; set; }

    public bool? RoundRight { get; set; }

    public decimal? RoundGrain { get; set; }

    public int PaymentMethod { get; set; }
}
