/*
 * Builds a MoneyBag from a cassette with a single hryvnia entry. The entry's bill list has one row
 * for each fixed denomination. Each row counts the cassette's bills of that denomination and
 * carries their sum.
 */
using PaymentBill = Galdelin.Kiosk.Data.Model.Payments.Bill;
using Cassette = Galdelin.Kiosk.Data.Model.Payments.Cassette;
using CurrencyCode = BarCodeDesigner.Enums.CurrencyCode;

namespace Galdelin.Kiosk.BarCodeDesigner;

public class MoneyBagFactory: IFactory<MoneyBag>
{
  /// <summary>
  /// Every nominal gives a row, even with zero notes, and a bill whose denomination is not in this
  /// list is not counted.
  /// </summary>
  private readonly decimal[] _nominals = { 1m, 2m, 5m, 10m, 20m, 50m, 100m, 200m, 500m };

  public MoneyBag Create(Cassette cassette)
  {
    var result = new MoneyBag()
    {
      CurrencyList = new List<CurrencyCash>(),
      BagNumber = cassette.ToString()
    };

    var currency =
      new CurrencyCash()
      {
        NumericCode = ((int)CurrencyCode.Hryvnia).ToString(),
        List = MakeCurrencyList(cassette.Bills)
      };

    result.CurrencyList.Add(currency);

    return result;
  }

  private List<BarCodeDesigner.Bill> MakeCurrencyList(List<PaymentBill> bills)
  {
    var list = _nominals
      .Select(nominal => new BarCodeDesigner.Bill()
      {
        Amount = bills.Count(x => x.Denomination == nominal), Denomination = nominal, IsExchange = false
      })
      .ToList();

    foreach (var item in list)
    {
      // For example, Amount 3 at Denomination 100 gives Sum 300.
      item.Sum = item.Amount * item.Denomination;
    }

    return list;
  }
}
