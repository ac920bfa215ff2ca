/*
 * A failed step of the EMV card read, with the operation result the reader reports for it.
 */
namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

public class EmvOperationException(string message, global::Interfaces.OperationResult errorType) : Exception(message)
{
    public global::Interfaces.OperationResult ErrorType { get; } = errorType;
}
