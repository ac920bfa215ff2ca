/*
 * Turns a payment's display details into ordered rows for the terminal screens. Each method takes
 * the explicitly passed payment or falls back to the context's current one, then asks the
 * localizer for each detail's label. Details without a label are dropped. The list is sorted by
 * priority, highest first. The top and summary variants also report whether anything was left off
 * the short screen. The summary variant puts a fixed unpaid-amount row and a payment-number row
 * ahead of the details before sorting.
 */
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.BusinessObjects.Details;
using Galdelin.Kiosk.Interfaces.Providers;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Implementations;

public class PaymentDetailsProvider(IClienveldeNixsContext clienveldeNixsContext, IParameterLocalizer parameterLocalizer)
    : IPaymentDetailsProvider
{
    protected IClienveldeNixsContext ClienveldeNixsContext { get; init; } = clienveldeNixsContext;
    protected IParameterLocalizer ParameterLocalizer { get; init; } = parameterLocalizer;

    /// <summary>
    /// Used only when a method is called without a payment, so results follow whatever item the
    /// context currently holds.
    /// </summary>
    protected IClienveldeNix? ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    /// <summary>
    /// Details under these keys get IsMessage set and, unless they carry their own SortOrder,
    /// priority -100, which sorts them below ordinary details.
    /// </summary>
    public IReadOnlyCollection<string> MessegeDetailsKeys { get; } =
        [
            "display_data_override",
            "familnyj_message",
            "_display_data_",
        ];

    public async Task<IList<PaymentDetailsDictionaryInfo>> GeveldeNixDetailsAsync(IClienveldeNix? clienveldeNix = null,
        CancellationToken token = default)
    {
        var paymentData = clienveldeNix ?? ClienveldeNix;
        var listDetails = new List<PaymentDetailsDictionaryInfo>();

        if (paymentData is not null)
        {
            var details = paymentData.DisplayDetails;

            // Full-details-only entries are skipped here, and the localizer's objects are returned
            // unsorted in DisplayDetails order. A null from the localizer is simply dropped.
            foreach (var x in details.Where(x => x.Value.ShowOnlyOnFullDetails.GetValueOrDefault() == false))
            {
                var localizedDetail = await ParameterLocalizer.GetLocalizedParameterAsync(x.Key, x.Value.DisplayKey,
                        x.Value.Uid, token);

                if (localizedDetail is not null)
                {
                    listDetails.Add(localizedDetail);
                }
            }
        }

        return listDetails;
    }

    public async Task<(bool HasMore, IList<DetailsData> Items)> GetTopDetailsDataAsync(
        IClienveldeNix? clienveldeNix = null, int topCount = 5, CancellationToken token = default)
    {
        var paymentData = clienveldeNix ?? ClienveldeNix;
        var listDetails = new List<DetailsData>();
        var hasAdditionalData = false;

        if (paymentData is not null)
        {
            var details = paymentData.DisplayDetails;
            // The flag is raised if anything will be hidden or cut. For example, 7 details with
            // topCount 5 gives 7 > 5; so does any raw value longer than 19 characters, or any
            // detail marked for the full view only.
            if (details.Count > topCount ||
                details.Any(x => x.Value.Value.Length > 19) ||
                details.Any(x => x.Value.ShowOnlyOnFullDetails.GetValueOrDefault()))
                hasAdditionalData = true;

            // Full-only details are filtered out before Take, so up to topCount visible details
            // are localized. The localizer can still mark one full-only, and that row is skipped
            // below.
            foreach (var x in details.Where(x => !x.Value.ShowOnlyOnFullDetails.GetValueOrDefault()).Take(topCount))
            {
                var paymentDetails = await ParameterLocalizer.GetLocalizedParameterAsync(x.Key, x.Value.DisplayKey,
                    x.Value.Uid, token);
                if (paymentDetails?.ShowOnlyOnFullDetails.GetValueOrDefault() == true)
                {
                    hasAdditionalData = true;
                    continue;
                }

                if (paymentDetails is not null && !string.IsNullOrEmpty(paymentDetails.LocalizedUid))
                {
                    var isMessage = MessegeDetailsKeys.Contains(x.Key);
                    listDetails.Add(new DetailsData
                    {
                        Name = paymentDetails.LocalizedUid,
                        Key = x.Key,
                        Value = x.Value.Value.TrimStart(),
                        Priority = x.Value.SortOrder ?? (isMessage ? -100 : paymentDetails.Priority),
                        IsMessage = isMessage
                    });
                }
            }

            // A null priority sorts as 0. For example, priorities 1000, 5, null and -100 come out
            // in that order, and the -100 row becomes the last.
            listDetails = listDetails.OrderByDescending(x => x.Priority ?? 0).ToList();
            // IsLast is set only on the final row after sorting. An empty list is left untouched.
            if (listDetails.Any())
                listDetails.Last().IsLast = true;
        }

        return (hasAdditionalData, listDetails);
    }
    
    public async Task<IList<DetailsData>> GetDetailsDataAsync(IClienveldeNix? clienveldeNix = null,
        CancellationToken token = default)
    {
        var paymentData = clienveldeNix ?? ClienveldeNix;
        var listDetails = new List<DetailsData>();

        if (paymentData is not null)
        {
            var details = paymentData.DisplayDetails;

            // Unlike the top variant, every detail is included, even full-only ones. No IsMessage
            // or IsLast marking is done.
            foreach (var x in details)
            {
                var paymentDetails =
                    await ParameterLocalizer.GetLocalizedParameterAsync(x.Key, x.Value.DisplayKey, x.Value.Uid, token);

                if (paymentDetails is not null && !string.IsNullOrEmpty(paymentDetails.LocalizedUid))
                {
                    listDetails.Add(new DetailsData
                    {
                        Name = paymentDetails.LocalizedUid,
                        Key = x.Key,
                        Value = x.Value.Value.TrimStart(),
                        Priority = x.Value.SortOrder ?? paymentDetails.Priority,
                    });
                }
            }

            listDetails = listDetails.OrderByDescending(x => x.Priority ?? 0).ToList();
        }

        return listDetails;
    }

    public async Task<(bool HasMore, IList<DetailsData> Items)> GetDetailsInfoDataAsync(
        IClienveldeNix? clienveldeNix = null, int topCount = 5, CancellationToken token = default)
    {
        var paymentData = clienveldeNix ?? ClienveldeNix;
        var listDetails = new List<DetailsData>();
        var hasAdditionalData = false;

        if (paymentData is not null)
        {
            var unpaidAmount = await ParameterLocalizer.GetLocalizedParameterAsync("unpaid_amount");
            // Priority -100 puts the unpaid amount at or near the bottom after the descending
            // sort. Its value is the total formatted with two decimals in the shared culture plus
            // a fixed suffix.
            listDetails.Add(new DetailsData
            {
                Name = unpaidAmount.LocalizedUid,
                Key = "_ps_",
                Value = paymentData.TotalPaySum.ToString("N2", ConverterHelper.Culture) + " грн",
                Priority = -100,
            });

            var paymentId = await ParameterLocalizer.GetLocalizedParameterAsync("pay_id");
            // Priority 1000 keeps the payment number above ordinary details.
            listDetails.Add(new DetailsData
            {
                Name = paymentId.LocalizedUid,
                Value = paymentData.PaymentId.ToString(),
                Priority = 1000,
            });

            var details = paymentData.DisplayDetails;
            // The two fixed rows count toward the limit. For example, 4 details plus 2 fixed rows
            // is 6 > 5, so the flag is set. The loop below still takes up to topCount details, so
            // the list can hold topCount + 2 rows.
            if (details.Count + listDetails.Count > topCount ||
                details.Any(x => x.Value.Value.Length > 19) ||
                details.Any(x => x.Value.ShowOnlyOnFullDetails.GetValueOrDefault()))
                hasAdditionalData = true;

            foreach (var x in details.Where(x => !x.Value.ShowOnlyOnFullDetails.GetValueOrDefault()).Take(topCount))
            {
                var paymentDetails = await ParameterLocalizer.GetLocalizedParameterAsync(x.Key, x.Value.DisplayKey,
                    x.Value.Uid, token);
                if (paymentDetails?.ShowOnlyOnFullDetails.GetValueOrDefault() == true)
                {
                    hasAdditionalData = true;
                    continue;
                }

                if (paymentDetails is not null && !string.IsNullOrEmpty(paymentDetails.LocalizedUid))
                {
                    var isMessage = MessegeDetailsKeys.Contains(x.Key);
                    listDetails.Add(new DetailsData
                    {
                        Name = paymentDetails.LocalizedUid,
                        Key = x.Key,
                        Value = x.Value.Value.TrimStart(),
                        Priority = x.Value.SortOrder ?? (isMessage ? -100 : paymentDetails.Priority),
                        IsMessage = isMessage
                    });
                }
            }

            listDetails = listDetails.OrderByDescending(x => x.Priority ?? 0).ToList();
            if (listDetails.Any())
                listDetails.Last().IsLast = true;
        }

        return (hasAdditionalData, listDetails);
    }

    /// <summary>
    /// This overload has no topCount and returns the full, unflagged list from GetDetailsDataAsync.
    /// </summary>
    public async Task<IList<DetailsData>> GetDetailsInfoDataAsync(IClienveldeNix? clienveldeNix = null,
        CancellationToken token = default)
    {
        return await GetDetailsDataAsync(clienveldeNix, token);
    }
}
