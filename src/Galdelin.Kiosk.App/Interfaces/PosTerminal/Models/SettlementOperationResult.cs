/*
 * Outcome of a card terminal settlement (closing the day): the parameterless form is a success,
 * the form with a message is a failure that carries the reason.
 */
namespace Interfaces.PosTerminal.Models
{
    public class SettlementOperationResult
    {
        public SettlementOperationResult()
        {
            Result = true;
        }

        public SettlementOperationResult(string errorMessage)
        {
            Result = false;
            ErrorMessage = errorMessage;
        }

        public bool Result { get; }

        public string ErrorMessage { get; }
    }
}
