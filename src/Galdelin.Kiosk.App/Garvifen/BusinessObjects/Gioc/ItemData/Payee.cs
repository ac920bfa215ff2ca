/*
 * Holds the payee's Id and Name, with its bank nested as a Bank.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class Payee
{
    public string Id { get; set; }
    public string Name { get; set; }
    public Bank Bank { get; set; }
}
