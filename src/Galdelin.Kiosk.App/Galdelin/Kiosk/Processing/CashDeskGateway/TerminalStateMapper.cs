/*
 * Turns a terminal state and a set of error flags into the status, code and text sent to a cash
 * desk. MapForCashDesk filters the flags and handles a removed cassette, then calls Map. Map lets
 * any remaining flag override the state and asks ErrorReason, which first tries ValidatorReason
 * for a specific banknote acceptor cause and otherwise walks the Priority table. All Reason values
 * are shared static instances, and ErrorReason compares one of them by reference.
 */
using CashDesk.Bridge;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Garvifen.BusinessObjects.PR;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

public static class TerminalStateMapper
{
    /// <summary>
    /// Several reasons share a code and differ only in description, so the cash desk needs the
    /// description to tell them apart.
    /// </summary>
    public static readonly Reason NotReady = new("1002", "Термінал не готовий");
    public static readonly Reason CassetteFull = new("1004", "Касета купюроприймача повна");
    public static readonly Reason EncashmentCassette = new("1002", "Помилка інкасаційної касети");
    public static readonly Reason Validator = new("1003", "Збій купюроприймача");
    public static readonly Reason ValidatorNotFound = new("1003", "Купюроприймач не знайдено");
    public static readonly Reason CassetteRemoved = new("1003", "Касету купюроприймача знято");
    public static readonly Reason BillJammed = new("1003", "Купюра застрягла в купюроприймачі");
    public static readonly Reason ValidatorJammed = new("1003", "Купюроприймач заклинило");
    public static readonly Reason ValidatorBlocked = new("1003", "Купюроприймач заблоковано");
    public static readonly Reason Cheated = new("1003", "Спроба шахрайства на купюроприймачі");
    public static readonly Reason ValidatorNotResponding = new("1003", "Купюроприймач не відповідає");
    public static readonly Reason Connection = new("1005", "Немає мережевого з'єднання");
    public static readonly Reason Communication = new("1005", "Немає зв'язку з сервером");

    public sealed class Reason
    {
        public Reason(string code, string description)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }

        public string Description { get; }
    }

    /// <summary>
    /// Every Internal reason shares NotReady's code 1002 and carries its own text.
    /// </summary>
    private static Reason Internal(string description) => new("1002", description);

    /// <summary>
    /// Checked in order, so the first matching flag wins: CONNECTION_ERROR | PRINTER_ERROR yields
    /// Connection, and a full cassette outranks a generic validator fault.
    /// </summary>
    private static readonly (PR_ERROR_TYPE Flag, Reason Reason)[] Priority =
    [
        (PR_ERROR_TYPE.COMMON_CASSET_IS_FULL, CassetteFull),
        (PR_ERROR_TYPE.ENCASHMENT_CASSET, EncashmentCassette),
        (PR_ERROR_TYPE.CASH_VALIDATOR_ERROR, Validator),
        (PR_ERROR_TYPE.SECURITY_ERROR, Internal("Помилка безпеки")),
        (PR_ERROR_TYPE.DATABASE_ERROR, Internal("Помилка бази даних")),
        (PR_ERROR_TYPE.LOW_FREE_SPACE, Internal("Недостатньо вільного місця")),
        (PR_ERROR_TYPE.APPLICATION_ERROR, Internal("Програмна помилка")),
        (PR_ERROR_TYPE.PAYMENT_MODULE_ERROR, Internal("Помилка модуля платежів")),
        (PR_ERROR_TYPE.CONNECTION_ERROR, Connection),
        (PR_ERROR_TYPE.COMMUNICATION_ERROR, Communication),
        (PR_ERROR_TYPE.PRINTER_ERROR, Internal("Помилка принтера")),
    ];

    public static (TerminalState State, string Code, string Description)
        MapForCashDesk(PrState state, PR_ERROR_TYPE error, ICashValidator validator, bool cassetteRemoved = false)
    {
        // From here on, only the flags left after PrServerErrors.Without count, and the raw error
        // is not used again.
        var effective = PrServerErrors.Without(error);
        // A removed cassette is reported only when some flag remains; with no flags it is ignored
        // and the state decides.
        if (effective != PR_ERROR_TYPE.NONE && cassetteRemoved)
            return (TerminalState.Error, CassetteRemoved.Code, CassetteRemoved.Description);

        // ERROR with no remaining flag would otherwise map to NotReady; treating it as IDLE
        // reports Ready instead.
        if (state == PrState.ERROR && effective == PR_ERROR_TYPE.NONE)
            state = PrState.IDLE;

        return Map(state, effective, validator);
    }

    public static (TerminalState State, string Code, string Description)
        Map(PrState state, PR_ERROR_TYPE error, ICashValidator validator)
    {
        // Any flag overrides the state, so a PAYMENT_IN terminal with a printer error reports
        // Error, not Money.
        if (error != PR_ERROR_TYPE.NONE)
        {
            var reason = ErrorReason(error, validator);
            return (TerminalState.Error, reason.Code, reason.Description);
        }

        // Only a state with no flags reaches here, and states not listed map to NotReady.
        return state switch
        {
            PrState.IDLE => (TerminalState.Ready, "0000", string.Empty),
            PrState.SEARCH_PAYMENT_SYSTEM or PrState.SEARCH_SERVICE or PrState.PAYMENT =>
                (TerminalState.Busy, "0000", string.Empty),
            PrState.PAYMENT_IN or PrState.PAYMENT_ACCEPTED or PrState.PAYMENT_COMPLETED =>
                (TerminalState.Busy, "0000", string.Empty),
            _ => (TerminalState.Error, NotReady.Code, NotReady.Description),
        };
    }

    public static Reason ErrorReason(PR_ERROR_TYPE error, ICashValidator validator)
    {
        if (error == PR_ERROR_TYPE.NONE)
            return new("0000", string.Empty);

        // Getting Validator back means no specific cause was found, so the Priority table decides;
        // STATE_PROCESS_JAM, for example, returns BillJammed at once.
        if (error.HasFlag(PR_ERROR_TYPE.CASH_VALIDATOR_ERROR))
        {
            var validatorReason = ValidatorReason(validator);
            if (!ReferenceEquals(validatorReason, Validator))
                return validatorReason;
        }

        foreach (var (flag, reason) in Priority)
            if ((error & flag) != PR_ERROR_TYPE.NONE)
                return reason;

        // Reached when only flags absent from Priority are set.
        return NotReady;
    }

    public static Reason ValidatorReason(ICashValidator validator)
    {
        // A null validator still yields a specific reason, so ErrorReason returns it without
        // consulting the table.
        if (validator == null)
            return ValidatorNotFound;

        switch (validator.CurrentState)
        {
            case ValidatorState.STATE_CASSETTE_FULL:
                return CassetteFull;

            case ValidatorState.STATE_CASSETTE_REMOVED:
                return CassetteRemoved;

            case ValidatorState.STATE_PROCESS_JAM:
                return BillJammed;

            case ValidatorState.STATE_VALIDATOR_JAM:
                return ValidatorJammed;

            case ValidatorState.STATE_VALIDATOR_CHEATED:
                return Cheated;

            case ValidatorState.STATE_NOT_RESPONDING:
                return ValidatorNotResponding;

            // IsBlocked is checked only for states not matched above, so a jam or full cassette
            // takes precedence.
            default:
                if (validator.IsBlocked)
                    return ValidatorBlocked;

                return Validator;
        }
    }
}
