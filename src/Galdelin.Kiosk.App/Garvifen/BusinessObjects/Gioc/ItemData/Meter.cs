/*
 * One meter on a bill: tariff and unit, old and new readings, a sum and an optional privilege.
 */
namespace Garvifen.BusinessObjects.Gioc.ItemData;

public class Meter
{
    public string Id { get; set; }
    public string Name { get; set; }
    public decimal Tariff { get; set; }
    public string Unit { get; set; }
    public decimal OldValue { get; set; }
    public decimal NewValue { get; set; }
    public decimal Sum { get; set; }
    public Privilege Privilege { get; set; }
}
