/*
 * Counts the cassettes whose opening (IncludeOpen) or closing (IncludeClose) is not sent yet.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetNotSendCassettesCount : IRequest<int>
{
    public bool IncludeOpen { get; }

    public bool IncludeClose { get; }

    public GetNotSendCassettesCount(bool includeOpen, bool includeClose)
    {
        IncludeOpen = includeOpen;
        IncludeClose = includeClose;
    }
}
