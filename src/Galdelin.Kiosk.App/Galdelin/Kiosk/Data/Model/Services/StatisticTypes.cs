/*
 * Maps the StatisticTypes table, whose rows hold statistic settings: author, grouping by object,
 * grouping period and sending frequency, the last two stored as plain integers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services
{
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
}
