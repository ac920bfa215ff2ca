/*
 * One selectable service entry with name, description and a decimal price.
 */
namespace Garvifen.BusinessObjects.GenericPageProperties;

public class GenericServiceItem
{
    public string Name { get; set; }
    public string Description { get; set; }
    public decimal Price { get; set; }
}
