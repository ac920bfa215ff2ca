/*
 * Payment states with the same names and numbers as StatusCodes, from Unknown at -1 to Fishing at
 * 30, so a cast through int maps each member to the one of the same name. The kiosk's own closing
 * states (PsPaid to ErrorPayment, 31 to 37) have no StatusCodes counterpart.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum PaymentStatus
{
    /// <summary>
    /// Unknown is -1, so a zero-initialized value is OpenedOnKiosk, not Unknown.
    /// </summary>
    Unknown = -1,
    OpenedOnKiosk = 0,
    ClosedOnKiosk = 1,
    Received = 2,
    ReadyForProcessing = 3,
    PlacedToQueue = 4,
    Processing = 5,
    ProcessedWithErrorReadyToReprocess = 6,
    ProcessedWithError = 7,
    SuccessfullyProcessed = 8,
    ReadyToReprocess = 9,
    ReadyToGetStatus = 10,
    CancelRequired = 11,
    Canceled = 12,
    KioskAdjustment = 13,
    ManualAnalysis = 14,
    BlockedOnXml = 15,
    BlockedOnKiosk = 16,
    WaitingForMoney = 17,
    CheckingRequisites = 18,
    RefillAllowed = 19,
    SubscriberNotFound = 20,  //нет подписчика запрошенного типа(телефон)
    MoneyNotReceived = 21,
    SetToCriticalError = 22,
    SetToProcessed = 23,
    SuspicionOfFraud = 24,
    LimitsOccurred = 25,
    FraudDetected = 26,
    FinMonitoring = 27,
    Fraud = 28,
    Refund = 29,
    Fishing = 30,

    // Added for the names the callers use that stand for no existing member.
    PsPaid = 31,
    PsError = 32,
    PsErrorAfterError = 33,
    PsPaidAfterError = 34,
    PsErrorPartialPaid = 35,
    CashInError = 36,
    ErrorPayment = 37,

    // Other names the callers use for the members above.
    Undefined = Unknown,
    WaitForMoney = WaitingForMoney,
    Success = PsPaid,
    Done = PsPaid,
    Error = PsError
}
