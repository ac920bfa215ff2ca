/*
 * Maps the BlacklistDetailsDictionary table: a payment detail key that is never shown.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Details;

public class BlacklistDetailsDictionary
{
    [Key]
    public int Id { get; set; }

    public string Key { get; set; } = null!;
}
