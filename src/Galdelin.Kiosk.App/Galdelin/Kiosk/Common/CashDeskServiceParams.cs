/*
 * The service parameters of payments that come from the shop's cash desk (they carry the cash
 * desk's ExternalId). SkipFinalPage: the service's "SkipFinalPage" parameter says the kiosk shows
 * no page with the receipt for it (the receiver then fetches no receipt, and the finalizer shows the
 * cash desk's own final page).
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces;

namespace Galdelin.Kiosk.Common;

public static class CashDeskServiceParams
{
    public const string SkipFinalPageParam = "SkipFinalPage";

    public static bool SkipFinalPage(IClienveldeNix payment, IServiceParametersProvider serviceParameters)
        => payment != null
           && !string.IsNullOrEmpty(payment.ExternalId)
           && serviceParameters.GetValue(payment.ServiceId, string.Empty, SkipFinalPageParam, false);
}
