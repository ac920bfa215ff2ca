/*
 * Holds one accumulated statistic per row: a type id, an accounting date, an optional object id, a
 * decimal value and a count, plus send-state fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Statistic
{
    public class KioskStatistic
    {
        /// <summary>
        /// The database generates this key on insert, so new rows leave it at zero.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KioskStatisticId { get; set; }

        [Required]
        public int StatisticTypeId { get; set; }

        [Required]
        public DateTime AccountingDate { get; set; }

        public int? StatisticObjectId { get; set; }

        [Required]
        public decimal StatisticValue { get; set; }

        /// <summary>
        /// Paired with LastSendDate, which stays null until a send time is stored.
        /// </summary>
        [Required]
        public bool NeedToSend { get; set; }

        public DateTime? LastSendDate { get; set; }

        [Required]
        public int StatisticCount { get; set; }
    }
}
