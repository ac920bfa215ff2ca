/*
 * Maps the ServiceRates table: a payments count per service, keyed by the service id itself.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("ServiceRates")]
public class ServiceRate
{
    [Key]
    public int Id { get; set; }

    [Required]
    public int PaymentsCount { get; set; }

    [ForeignKey("Id")]
    public Service Service { get; set; } = null!;
}
