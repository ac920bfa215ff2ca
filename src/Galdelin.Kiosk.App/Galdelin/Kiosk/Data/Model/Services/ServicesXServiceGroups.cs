/*
 * Each row pairs one ServiceId with one ServiceGroupId, so a service can belong to several groups
 * beyond the single group named by Service.ServiceGroupId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

/// <summary>
/// Описывает связку между группой услуг и услугой, привязанной к ней (таблица ServicesXServiceGroups)
/// </summary>
[Table("ServicesXServiceGroups")]
public class ServicesXServiceGroups
{
    [Required]
    public int ServiceId { get; set; }
    public Service Service { get; set; } = null!;
    [Required]
    public int ServiceGroupId { get; set; }
    public ServiceGroup ServiceGroup { get; set; } = null!;
}
