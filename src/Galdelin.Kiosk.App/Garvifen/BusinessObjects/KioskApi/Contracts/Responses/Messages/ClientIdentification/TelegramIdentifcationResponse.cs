/*
 * Poll contracts for client identification: the request names a payment, a set of payment ids and
 * a CnsId, and the response reports whether polling should stop, whether the client confirmed, the
 * identified CnsId and whether another method must be chosen. The Telegram pair only adds a
 * CodeSender to the response.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;

public class PollClientIdentificationBaseRequest : IBasePollRequest
{
    public long PayId { get; set; }

    /// <inheritdoc/>
    public IEnumerable<long> PayIds { get; set; }

    public long CnsId { get; set; }
}

public class PollClientIdentificationBaseResponse : IBasePollResponce, IBaseMessageResponse
{
    public PollClientIdentificationBaseResponse()
    {
        // Variables has a private setter, so creating it here gives callers a non-null list they
        // can add to but never replace.
        Variables = new List<Variable>();
    }

    public bool NeedEndPoll { get; set; }

    public bool ClientConfirmed { get; set; }

    /// <summary>
    /// Id identification in base
    /// </summary>
    public long ClientCnsId { get; set; }

    public bool NeedSelectOtherMethod { get; set; }

    public List<Variable> Variables { get; private set; }
}

public class TelegramIdentifcationRequest : PollClientIdentificationBaseRequest
{ }

public class TelegramIdentifcationResponse : PollClientIdentificationBaseResponse
{
    public CodeSender CodeSender { get; set; }
}
