/*
 * Maps the Currencies table of id, name and short name, which services and bills reference through
 * CurrencyId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payments;

[Table("Currencies")]
public class Currency
{
    [Key]
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
}
