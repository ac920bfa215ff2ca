/*
 * Holds the privilege's units and percent, both stored as strings, not numbers.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class Privilege
{
    public string Units { get; set; }
    public string Percent { get; set; }
}
