/*
 * Signals a printer failure with a StatusCode and an optional description. No constructor passes
 * text to the base class, so the inherited Message stays the default one.
 */
using Interfaces.Printers.Enum;
using System;

namespace Interfaces.Printers
{
    public class PrinterException : Exception
    {
        public Enum.StatusCode StatusCode { get; }
        public string MessageDesc { get; }
        /// <summary>
        /// This property is separate from InnerException, which stays null, and it can also be set
        /// after construction.
        /// </summary>
        public Exception Exception { get; set; }

        public PrinterException(StatusCode code)
        {
            StatusCode = code;
        }

        public PrinterException(StatusCode code, string message)
        {
            MessageDesc = message;
            StatusCode = code;
        }

        /// <summary>
        /// Chains to the message constructor with exception.Message, so a null exception throws
        /// NullReferenceException before this body runs.
        /// </summary>
        public PrinterException(StatusCode code, Exception exception)
            : this(code, exception.Message)
        {
            Exception = exception;
        }
    }
}
