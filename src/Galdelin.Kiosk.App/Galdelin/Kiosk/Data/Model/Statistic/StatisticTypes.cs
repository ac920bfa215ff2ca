/*
 * Maps the StatisticTypes table: per type, an author id, whether values group by object id, a
 * grouping period type and a sending frequency, all plain integers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Statistic;

[Table("StatisticTypes")]
public class StatisticTypes
{
    [Key]
    public int Id { get; set; }

    [Required]
    public int StatisticAuthorId { get; set; }

    [Required]
    public bool GroupByObjectId { get; set; }

    [Required]
    public int GroupingPeriodType { get; set; }

    [Required]
    public int SendingFrequency { get; set; }
}
