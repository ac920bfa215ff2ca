/*
 * Holds the MetersOnly flag carried with a bill product.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class Parameters
{
    public bool MetersOnly { get; set; }
}
