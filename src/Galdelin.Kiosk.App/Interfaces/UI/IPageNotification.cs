/*
 * Notifications a page receives about validation stages and payment-receiver errors. Most of them
 * return Task<bool>, so the handler reports a result asynchronously; ValidationChanged also
 * carries the new status.
 */
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;

namespace Interfaces.UI
{
    public interface IPageNotification
    {
        Task<bool> ValidationComplete(ValidationEventArgs args);
        Task<bool> ValidationFailed(ValidationEventArgs args);
        Task<bool> ValidationFinished(ValidationEventArgs args);
        Task ValidationChanged(ValidationStatus status, ValidationEventArgs args);
        Task<bool> PaymentsReceiverStateError();
    }
}
