/*
 * Builds the bank's collection barcode text for a cassette. The text is the ATM02. prefix, then
 * semicolon-separated fields: bank code, terminal code, cassette id, local close time and a
 * cassette field. The cassette field joins the hryvnia code, the total in hundredths and a
 * denomination-count list with colons. Codes come from kiosk properties, and an unset property
 * gives an empty field.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using System.Globalization;
using System.Text;
using CurrencyCode = BarCodeDesigner.Enums.CurrencyCode;

namespace BarCodeDesigner;

public class NorviliaFlatBarCodeDesigner: Galdelin.Kiosk.BarCodeDesigner.IBarCodeDesigner
{
  private readonly IMediator _mediator;
  private readonly IKioskPropertyProvider _kioskPropertyProvider;

  private const string BarCodeType = "ATM02.";


  public NorviliaFlatBarCodeDesigner(IMediator mediator, IKioskPropertyProvider kioskPropertyProvider)
  {
    _mediator = mediator;
    _kioskPropertyProvider = kioskPropertyProvider;
  }

  public string MakeBarCode(Cassette moneyBag)
  {
    // Takes BillsCount from the first bill of each denomination group and scales by 100. For
    // example, groups 100 with count 3 and 50 with count 2 give 400, then 40000.
    var totalSum = moneyBag.Bills.GroupBy(x => x.Denomination).Sum(x => x.Key * (x.FirstOrDefault()?.BillsCount ?? 0))*100;   
    
    var bankCode =_kioskPropertyProvider.GetString(KioskPropertyKeys.BankIdentifier, "");
    var atmCode =_kioskPropertyProvider.GetString(KioskPropertyKeys.AtmIdentifier, "");
    var openDate =_kioskPropertyProvider.GetString(KioskPropertyKeys.DailyOpenDate, "");
    var appVersion =_kioskPropertyProvider.GetString(KioskPropertyKeys.AppVersion, ""); 
    
    // Groups are sorted by ascending denomination and joined as value-count with # between, for
    // example "50-2#100-3".
    var currency = String.Join("#", moneyBag.Bills.GroupBy(x => x.Denomination).OrderBy(x=>x.Key).Select(x => $"{x.Key.ToString("0", CultureInfo.InvariantCulture)}-{x.FirstOrDefault()?.BillsCount ?? 0}").ToArray());

    var cassettes = $"{((int)CurrencyCode.Hryvnia).ToString("0", CultureInfo.InvariantCulture)}"
                    + ":" + $"{totalSum.ToString("0", CultureInfo.InvariantCulture)}"
                    + ":" + $"{currency}";

    // A null CloseDate gives an empty field between semicolons, because String.Join treats null as
    // empty.
    return BarCodeType 
           + String.Join(";", bankCode, atmCode, moneyBag.Id.ToString(CultureInfo.InvariantCulture), moneyBag.CloseDate?.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss"), cassettes);
  }
}
