/*
 * Models a collection record. It holds a bag number and, for each currency, bills with their
 * count, denomination, sum and exchange flag. The constructors start every list empty.
 */
namespace Galdelin.Kiosk.BarCodeDesigner;

public class MoneyBag
{
  public MoneyBag()
  {
    CurrencyList = new List<CurrencyCash>();
  }

  public string BagNumber { get; set; }

  public List<CurrencyCash> CurrencyList { get; set; }
}

public class CurrencyCash
{
  public CurrencyCash()
  {
    List = new List<Bill>();
  }

  public string NumericCode { get; set; }
  public List<Bill> List { get; set; }
}

public class Bill
{
  public int Amount { get; set; }

  public decimal Denomination { get; set; }

  /// <summary>
  /// The factory sets this to Amount times Denomination.
  /// </summary>
  public decimal Sum { get; set; }

  public bool IsExchange { get; set; }
}
