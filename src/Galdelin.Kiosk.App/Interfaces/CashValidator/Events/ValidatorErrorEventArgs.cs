/*
 * Event data with a settable text message; the parameterless constructor leaves Message null until
 * it is assigned.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class ValidatorErrorEventArgs: EventArgs
    {
        public string Message { get; set; }

        public ValidatorErrorEventArgs()
        {

        }

        public ValidatorErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
