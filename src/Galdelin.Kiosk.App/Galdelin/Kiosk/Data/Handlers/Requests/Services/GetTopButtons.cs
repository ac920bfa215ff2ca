/*
 * Asks for the services of the two top buttons.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

/// <summary>
/// MediatR request answering a service list or null; its three optional parameters and defaults
/// match GetMainBigService, so both can be built from the same values.
/// </summary>
public class GetTopButtons : IRequest<List<Service>?>
{
    /// <summary>
    /// Null unless given; no empty list replaces it.
    /// </summary>
    public List<string>? SelectButtonIdIfServiceEntryPageIsNot { get; }

    public int PayMethodId { get; }

    public bool IncludePayoutService { get; }

    public GetTopButtons(List<string>? selectButtonIdIfServiceEntryPageIsNot = null, int payMethodId = 0, bool includePayoutService = false)
    {
        SelectButtonIdIfServiceEntryPageIsNot = selectButtonIdIfServiceEntryPageIsNot;
        PayMethodId = payMethodId;
        IncludePayoutService = includePayoutService;
    }
}
