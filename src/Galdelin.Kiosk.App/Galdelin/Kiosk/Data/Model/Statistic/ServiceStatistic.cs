/*
 * Maps the ServicesStatistic table: per service, counts of transitions and transactions gathered
 * from a start time, with send-state fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Data.Model.Statistic;

[Table("ServicesStatistic")]
public class ServiceStatistic
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }

    [Required]
    public ServiceStatisticType StatisticType { get; set; }

    [Required]
    public DateTime StartOfStatisticCollection { get; set; }

    [Required]
    public int ServiceId { get; set; }

    /// <summary>
    /// ServGroupId and ButtonId are nullable, so a row may carry the service alone, without group
    /// or button context.
    /// </summary>
    public int? ServGroupId { get; set; }

    public int? ButtonId { get; set; }

    [Required]
    public bool IsMultiContext { get; set; }

    [Required]
    public int NumberOfTransitions { get; set; }

    public DateTime? LastSendDate { get; set; }

    [Required]
    public bool NeedToSend { get; set; }

    [Required]
    public int NumberOfTransactions { get; set; }
}
