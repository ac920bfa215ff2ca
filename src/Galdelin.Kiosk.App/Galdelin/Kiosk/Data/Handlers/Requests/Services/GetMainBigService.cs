/*
 * Asks for the service of the main big button.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

/// <summary>
/// MediatR request answering a Service or null; every parameter is optional, so a bare constructor
/// call sends a null id list, pay method 0 and no payout service.
/// </summary>
public class GetMainBigService : IRequest<Service?>
{
    /// <summary>
    /// Null by default; no empty list is put in its place.
    /// </summary>
    public List<string>? SelectButtonIdIfServiceEntryPageIsNot { get; }

    public int PayMethodId { get; }

    public bool IncludePayoutService { get; }

    public GetMainBigService(List<string>? selectButtonIdIfServiceEntryPageIsNot = null, int payMethodId = 0, bool includePayoutService = false)
    {
        SelectButtonIdIfServiceEntryPageIsNot = selectButtonIdIfServiceEntryPageIsNot;
        PayMethodId = payMethodId;
        IncludePayoutService = includePayoutService;
    }
}
