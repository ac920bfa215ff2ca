/*
 * Holds a bank's name, Mfo and account, all as plain strings.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class Bank
{
    public string Name { get; set; }
    public string Mfo { get; set; }
    public string Account { get; set; }
}
