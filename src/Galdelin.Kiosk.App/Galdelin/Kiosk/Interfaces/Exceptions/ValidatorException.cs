/*
 * The error a cash validator driver throws: the status code says what failed (port, reply,
 * detection, command), and the message is the code's name unless the thrower gives its own.
 */
using Interfaces.CashValidator.Enums;

namespace Galdelin.Kiosk.Interfaces.Exceptions
{
    public class ValidatorException : Exception
    {
        public ValidatorException(ValidatorStatusCode validatorStatusCode)
            : this(validatorStatusCode, validatorStatusCode.ToString())
        {
        }

        public ValidatorException(ValidatorStatusCode validatorStatusCode, string message)
            : base(message)
        {
            ValidatorStatusCode = validatorStatusCode;
        }

        public ValidatorStatusCode ValidatorStatusCode { get; }
    }
}
