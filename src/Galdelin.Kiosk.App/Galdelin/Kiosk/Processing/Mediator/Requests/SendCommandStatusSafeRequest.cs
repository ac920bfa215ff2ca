/*
 * Reports a command's outcome. With the defaults, a bare call counts as a success with no message,
 * and all values are fixed at construction.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests.Base;
using MediatR;
using Garvifen.BusinessObjects.Kiosk;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class SendCommandStatusSafeRequest : BaseResultRequest, IRequest<Unit>
    {
        public KioskCommand Command { get; }
        public bool IsSuccess { get; }
        public string Message { get; }

        /// <summary>
        /// A non-null certificate is stored in OverrideCertifate, inherited from BaseResultRequest;
        /// left null, nothing is overridden here.
        /// </summary>
        public SendCommandStatusSafeRequest(KioskCommand command, bool isSuccess = true, string message = null, X509Certificate2 overrideCertificate = null)
        {
            Command = command;
            IsSuccess = isSuccess;
            Message = message;
            OverrideCertifate = overrideCertificate;
        }
    }
}
