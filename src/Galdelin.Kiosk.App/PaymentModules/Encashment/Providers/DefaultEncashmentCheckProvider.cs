/*
 * Turns a cassette-collection request into a printable check: the caller's parameters are checked
 * and copied, the cassette is loaded through MediatR, and its bills are folded into fixed-width
 * table text. That text, the kiosk properties, the terminal id and a base36 form of the cassette
 * id are added as named values. Each value fills a %name% placeholder in the XML template that is
 * returned with it. Create is the only entry point, and the class keeps no state between calls
 * beyond its injected services.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Processing.Encashment;
using MediatR;
using Interfaces.Certificates;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;

namespace PaymentModules.Encashment.Providers;

public class DefaultEncashmentCheckProvider : IEncashmentCheckProvider
{
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly IMediator _mediator;
    /// <summary>
    /// Create checks these keys before doing any work. Any other keys the caller sends are passed
    /// through unchanged to the template.
    /// </summary>
    private readonly string[] _requiredParams = { "cassette_id", "user_name", "user_login" };
    private readonly IKioskPropertyProvider _kioskPropertyProvider;

    public DefaultEncashmentCheckProvider(
        ITerminalIdAccessor terminalIdAccessor,
        IMediator mediator,
        IKioskPropertyProvider kioskPropertyProvider)
    {
        _terminalIdAccessor = terminalIdAccessor;
        _mediator = mediator;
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

        // The values are copied into a new dictionary, so the Adds below never change the caller's
        // dictionary. If the caller already supplied a key such as "header", the later Add of that
        // key throws.
        var parameters = new StringDictionary();

        foreach (var key in contextParams.Keys)
        {
            parameters.Add(key.ToString(), contextParams[key.ToString()]);
        }

        var cassetteId = Convert.ToInt64(contextParams["cassette_id"]);
        // The call blocks on Result, so Create stays synchronous for as long as the lookup takes.
        var cassette = _mediator.Send(new GetCassetteById(cassetteId), CancellationToken.None).Result;
        var billsCount = 0;
        var sum = 0.0m;
        var billsInfoStr = string.Empty;

        // Groups are sorted by ascending denomination. Only the first record of each group
        // supplies its count.
        foreach (var g in cassette.Bills.GroupBy(x => x.Denomination).OrderBy(x => x.Key))
        {
            var denom = g.Key;
            var count = g.FirstOrDefault()?.BillsCount ?? 0;
            // Each column is right-aligned in 12 characters, and the "0" format rounds to whole
            // numbers. For example, denomination 50 with count 3 gives a row ending in "50", "3"
            // and "150".
            billsInfoStr +=
                $"{denom.ToString("0", CultureInfo.InvariantCulture),12}{count.ToString("0", CultureInfo.InvariantCulture),12}{(denom * count).ToString("0", CultureInfo.InvariantCulture),12}\r\n";
            billsCount += count;
            sum += denom * count;
        }

        if (!string.IsNullOrEmpty(billsInfoStr))
        {
            // The last CRLF is removed so that %bills_info% does not leave a blank line before the
            // divider. An empty cassette leaves the string empty.
            billsInfoStr = billsInfoStr.TrimEnd('\r', '\n');
        }

        // A width of 24 puts the count total under the count column (12+12), and the sum lands
        // under the sum column. For example, 3×50 and 2×100 give 5 and 350.
        var totalInfoStr =
            $"{billsCount.ToString("0", CultureInfo.InvariantCulture),24}{sum.ToString("0", CultureInfo.InvariantCulture),12}";

        parameters.Add("header", _kioskPropertyProvider.GetString(KioskPropertyKeys.ENCASHMENT_NOTIFICATION_TEXT, string.Empty));
        parameters.Add("footer", _kioskPropertyProvider.GetString(KioskPropertyKeys.ENCASHMENT_NOTIFICATION_TEXT_BOTTOM, string.Empty));
        parameters.Add("terminal_addr", _kioskPropertyProvider.GetString(KioskPropertyKeys.ADDRESS, string.Empty));
        // When there is no terminal id, the value stored is null.
        parameters.Add("terminal_id",
            _terminalIdAccessor.TerminalId?.ToString("0", CultureInfo.InvariantCulture));
        parameters.Add("cassette_id_base36",
            DispatcherCommon.EncodeToBase36(cassetteId));
        // A cassette with no close date prints DateTime.MinValue.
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
    /// Returns true only when every required key is present. A key whose value is empty still
    /// passes.
    /// </summary>
    private bool ValidateParams(StringDictionary contextParams)
    {
        return _requiredParams.All(contextParams.ContainsKey);
    }

    private string GetCheckTemplate()
    {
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

<barcode>%cassette_id_base36%</barcode>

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

/// <summary>
/// Thrown by Create when a required key is missing. It carries the caller's original dictionary for
/// inspection.
/// </summary>
public class InvalidContextParamsException : Exception
{
    public StringDictionary ContextParams { get; set; }
}
