/*
 * Maps the Providers table: id, optional name and an active flag; every Service references one
 * provider.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("Providers")]
public class Provider
{
    [Key]
    public int Id { get; set; }
    public string? Name { get; set; }
    public bool IsActive { get; set; }
}
