/*
 * Maps the DetailsDictionary table: how a payment detail key is shown, by translation uid and
 * priority.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Details;

public class DetailsDictionary
{
    [Key]
    public int Id { get; set; }

    public string Key { get; set; } = null!;

    public int? Uid { get; set; }

    public int? Priority { get; set; }

    public bool? ShowOnlyOnFullDetails { get; set; }
}
