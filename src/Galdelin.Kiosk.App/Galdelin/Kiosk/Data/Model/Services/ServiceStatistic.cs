/*
 * Maps one row of the ServicesStatistic table, which holds a service's transition and transaction
 * counts, optionally narrowed to a group or button. The row also keeps when counting started and
 * whether the results are still to be sent.
 */
using System;
using Galdelin.Kiosk.Data.Enums;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Services
{
    [Table("ServicesStatistic")]
    public class ServiceStatistic
    {
        /// <summary>
        /// The database assigns Id on insert, as an identity column.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        public ServiceStatisticTypes StatisticType { get; set; }

        [Required]
        public DateTime StartOfStatisticCollection { get; set; }

        [Required]
        public int ServiceId { get; set; }

        /// <summary>
        /// Nullable, unlike ServiceId, so a row may carry no group or button.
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
}
