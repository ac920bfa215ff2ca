/*
 * Maps the ServiceCards table: one row per card, keyed by the card hash. Each row holds a salted
 * PIN hash, the owning user id, and registration, approval and send times.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model
{
    [Table("ServiceCards")]
    public class ServiceCard
    {
        [Key]
        public string CardHash { get; set; } = null!;
        public string PinHash { get; set; } = null!;
        public string PinSalt { get; set; } = null!;
        public int UserId { get; set; }
        public DateTime RegisteredAt { get; set; }
        /// <summary>
        /// Stays null until an approval time is stored.
        /// </summary>
        public DateTime? ApprovedAt { get; set; }
        public string? RegistrationId { get; set; }
        public DateTime? TimeSent { get; set; }
        public bool IsToken { get; set; }
    }
}
