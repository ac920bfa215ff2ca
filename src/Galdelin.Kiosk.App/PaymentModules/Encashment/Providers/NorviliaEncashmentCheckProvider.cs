/*
 * Builds the same collection check as the default provider, but the code printed on it is a QR
 * code whose content comes from the barcode designer. Create checks and copies the caller's
 * parameters, loads the cassette synchronously through MediatR, and formats the bills into
 * fixed-width rows with a totals line. It then adds the kiosk properties, the terminal id and the
 * designer's string. The returned check pairs these named values with an XML template whose %name%
 * placeholders they fill.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using Galdelin.Kiosk.BarCodeDesigner;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using MediatR;
using Interfaces.Certificates;
using Galdelin.Kiosk.Processing.Encashment;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Data.Enums;

namespace PaymentModules.Encashment.Providers;

public class NorviliaEncashmentCheckProvider : IEncashmentCheckProvider
{
    private readonly IBarCodeDesigner _barCodeDesigner;
    private readonly IMediator _mediator;
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    /// <summary>
    /// Create rejects a request that lacks any of these keys. All other keys are passed through
    /// unchanged.
    /// </summary>
    private readonly string[] _requiredParams = { "cassette_id", "user_name", "user_login" };
    private readonly IKioskPropertyProvider _kioskPropertyProvider;

    public NorviliaEncashmentCheckProvider(
        IBarCodeDesigner barCodeDesigner,
        IMediator mediator,
        ITerminalIdAccessor terminalIdAccessor,
        IKioskPropertyProvider kioskPropertyProvider)
    {
        _barCodeDesigner = barCodeDesigner;
        _mediator = mediator;
        _terminalIdAccessor = terminalIdAccessor;
        _kioskPropertyProvider = kioskPropertyProvider;
    }

    public CheckToPrint Create(StringDictionary contextParams)
    {
        if (!ValidateParams(contextParams))
        {
            throw new InvalidContextParamsException
            {
                ContextParams = contextParams
            };
        }

        // The new dictionary leaves the caller's copy untouched. A caller key that matches one
        // added below makes that Add throw.
        var parameters = new StringDictionary();

        foreach (var key in contextParams.Keys)
        {
            parameters.Add(key.ToString(), contextParams[key.ToString()]);
        }

        var cassetteId = Convert.ToInt64(contextParams["cassette_id"]);
        // Blocking on Result keeps Create synchronous.
        var cassette = _mediator.Send(new GetCassetteById(cassetteId), CancellationToken.None).Result;
        var billsCount = 0;
        var sum = 0.0m;
        var billsInfoStr = string.Empty;

        // Rows run in ascending denomination order. Each group's count is taken from its first
        // record only.
        foreach (var g in cassette.Bills.GroupBy(x => x.Denomination).OrderBy(x => x.Key))
        {
            var denom = g.Key;
            var count = g.FirstOrDefault()?.BillsCount ?? 0;
            // Three right-aligned 12-character columns, rounded to whole numbers. For example, 100
            // with count 2 gives "100", "2" and "200".
            billsInfoStr +=
                $"{denom.ToString("0", CultureInfo.InvariantCulture),12}{count.ToString("0", CultureInfo.InvariantCulture),12}{(denom * count).ToString("0", CultureInfo.InvariantCulture),12}\r\n";
            billsCount += count;
            sum += denom * count;
        }

        if (!string.IsNullOrEmpty(billsInfoStr))
        {
            // Dropping the final CRLF stops the placeholder from adding a blank line. With no
            // bills the string stays empty.
            billsInfoStr = billsInfoStr.TrimEnd('\r', '\n');
        }

        // A width of 24 aligns the total count with the count column and the sum with the sum
        // column. For example, 3×50 plus 2×100 gives 5 and 350.
        var totalInfoStr =
            $"{billsCount.ToString("0", CultureInfo.InvariantCulture),24}{sum.ToString("0", CultureInfo.InvariantCulture),12}";

        parameters.Add("header", _kioskPropertyProvider.GetString(KioskPropertyKeys.ENCASHMENT_NOTIFICATION_TEXT, string.Empty));
        parameters.Add("footer", _kioskPropertyProvider.GetString(KioskPropertyKeys.ENCASHMENT_NOTIFICATION_TEXT_BOTTOM, string.Empty));
        parameters.Add("terminal_addr", _kioskPropertyProvider.GetString(KioskPropertyKeys.ADDRESS, string.Empty));
        parameters.Add("terminal_id",
            _terminalIdAccessor.TerminalId?.ToString("0", CultureInfo.InvariantCulture));
        // The QR content is built from the whole cassette. It is stored under the key that the
        // template's qrcode tag reads.
        var qrString = _barCodeDesigner.MakeBarCode(cassette);
        parameters.Add("cassette_id_base36", qrString);
        // A missing close date falls back to DateTime.MinValue.
        parameters.Add("date_time", (cassette.CloseDate?.ToLocalTime() ?? DateTime.MinValue).ToString("dd/MM/yyyy HH:mm:ss"));
        parameters.Add("bills_info", billsInfoStr);
        parameters.Add("total_info", totalInfoStr);

        var template = GetCheckTemplate();

        return new CheckToPrint
        {
            Parameters = parameters,
            Template = template
        };
    }

    /// <summary>
    /// Passes when every required key exists, even if its value is empty.
    /// </summary>
    private bool ValidateParams(StringDictionary contextParams)
    {
        return _requiredParams.All(contextParams.ContainsKey);
    }

    private string GetCheckTemplate()
    {
        // The column header is indented two more spaces than in the default template.
        return
            @"<?xml version=""1.0"" encoding=""windows-1251""?>
<check type=""text"">
<b><font name=""a"" align=""center"">******************************************</font></b>
<b><font align=""center"">Квитанцiя #  %cassette_id%</font></b>
<font name=""a"" align=""left"">%header%</font>

<b>Термiнал: </b>%terminal_id%
<b>Адреса: </b>%terminal_addr%
<b>Дата: </b>%date_time%

<b>Iнкасатор: </b>%user_name% (%user_login%)
<b>Iнкасацiя: </b>%cassette_id%

<qrcode>%cassette_id_base36%</qrcode>

<font name=""a"" align=""center"">
<pre>
  Номiнал   Кiлькiсть        Сума
------------------------------------
%bills_info%
------------------------------------
%total_info%
</pre>
</font>
</check>";
    }
}
