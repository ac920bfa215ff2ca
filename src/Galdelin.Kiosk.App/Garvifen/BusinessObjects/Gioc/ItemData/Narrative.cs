/*
 * Holds the narrative's Name and Vat, both kept as strings, not numbers.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class Narrative
{
    public string Name { get; set; }
    public string Vat { get; set; }
}
