/*
 * Operation outcome codes: Ok is zero, and the failure kinds follow.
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
        Internal = 3
    }
}
