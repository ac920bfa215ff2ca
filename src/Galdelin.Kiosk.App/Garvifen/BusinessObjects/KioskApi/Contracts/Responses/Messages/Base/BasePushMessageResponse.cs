/*
 * Shared base for push poll contracts: the request carries one PayId and a set of PayIds, and the
 * response carries the poll outcome flags, a CnsId and a Variables list. The Bank, TelriRen,
 * BankVostok, Mono and QR cashout contracts derive from these.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

public class BasePushRequest : IBasePollRequest
{
    public long PayId { get; set; }

    /// <inheritdoc/>
    public IEnumerable<long> PayIds { get; set; }
}

public class BasePushResponse : IBasePollResponce, IBaseMessageResponse
{
    public BasePushResponse()
    {
        // Variables has only a private setter, so this constructor is the one place the list is
        // created; callers always get an empty, non-null list.
        this.Variables = new List<Variable>();
    }

    /// <summary>
    /// True if poller needs to end polling.
    /// </summary>
    public bool NeedEndPoll { get; set; }

    /// <summary>
    /// True if user has accepted bank message.
    /// </summary>
    public bool ClientConfirmed { get; set; }

    /// <summary>
    /// Updated cns id from qr identification
    /// </summary>
    public long ClientCnsId { get; set; }

    /// <summary>
    /// При последующих запросах, определяет, нужно ли убрать заголовок с текстом-подсказкой для отправки баннкового сообщения
    /// </summary>
    public bool NeedSelectOtherMethod { get; set; }

    public List<Variable> Variables { get; private set; }
}
