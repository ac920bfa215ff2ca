/*
 * Maps one row of the Addresses table: a server URI with its service type, priority, DNS identity
 * and optional connect-after value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Data.Model;

[Table("Addresses")]
public class Address
{
    [Key]
    public long Id { get; set; }
    public string? Name { get; set; }
    public Uri? Uri { get; set; }
    public ServiceTypes Type { get; set; }
    /// <summary>
    /// Nullable, so reachability has three states, with null meaning none is recorded.
    /// </summary>
    public bool? Reachable { get; set; }
    public string? DnsIdentity { get; set; }
    public int Priority { get; set; }
    public int? ConnectAfter { get; set; }
}
