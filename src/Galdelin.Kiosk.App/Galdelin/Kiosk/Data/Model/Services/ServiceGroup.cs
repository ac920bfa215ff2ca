/*
 * Maps the ServiceGroups table: a required name, optional description and duplicate-check details,
 * and a hidden flag. Services join a group directly through ServiceGroupId or through
 * ServicesXServiceGroups rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("ServiceGroups")]
public class ServiceGroup
{
    [Key]
    public int Id { get; set; }

    [Required]
    public string Name { get; set; } = null!;

    public string? GroupDescr { get; set; }

    public string? DetailsForCheckingDuplicates { get; set; }

    [Required]
    public bool IsHidden { get; set; }

    public List<Service>? Services { get; set; } = null;
    public List<ServicesXServiceGroups>? ServicesXServiceGroups { get; set; } = null;
}
