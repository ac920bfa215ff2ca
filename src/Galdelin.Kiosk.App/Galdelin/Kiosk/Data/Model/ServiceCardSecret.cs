/*
 * Maps the ServiceCardSecrets table as a store of optional string values keyed by name, each
 * stamped with its last update time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model
{
    [Table("ServiceCardSecrets")]
    public class ServiceCardSecret
    {
        [Key]
        public string Name { get; set; } = null!;
        public string? Value { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
