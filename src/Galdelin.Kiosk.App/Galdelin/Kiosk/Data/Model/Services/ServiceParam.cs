/*
 * Maps the ServiceParams table of typed parameters for a service, each holding a string or a
 * decimal value, with an optional parent parameter.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("ServiceParams")]
public class ServiceParam
{
    /// <summary>
    /// Id and ServiceId together form the key, in that column order, so the same Id may repeat
    /// under different services.
    /// </summary>
    [Key]
    [Column(Order = 1)]
    public int Id { get; set; }

    public int? ParentId { get; set; }

    [Key]
    [Column(Order = 2)]
    public int ServiceId { get; set; }

    [ForeignKey("ServiceId")]
    public Service Service { get; set; } = null!;

    public int TypeId { get; set; }

    public string? SubItem { get; set; }

    public string? Name { get; set; }

    public string? StringValue { get; set; }

    public decimal? NumberValue { get; set; }
}
