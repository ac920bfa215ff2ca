/*
 * Operation outcome codes: Ok (also OK, Success) is zero, and the failure kinds follow.
 */
namespace Interfaces
{
    /// <summary>
    /// Результаты операции
    /// </summary>
    public enum OperationResult
    {
        Ok = 0,
        ConnectionError = 1,
        ProcessingError = 2,
        Internal = 3,
        // The names the card reader (021) and its screens (039) use: OK and Success are Ok; the
        // others are outcomes of their own.
        OK = Ok,
        Success = Ok,
        Fail = 4,
        DeviceFailure = 5,
        NotFound = 6,
        UnknownError = 7,
        Busy = 8,
        NotReady = 9
    }
}
