/*
 * These are MediatR notifications for the requisites-validation lifecycle: started, success and
 * error, finished, and the end of the validation state. Only the success and error notifications
 * carry the ValidationEventArgs. The others are empty markers whose type alone tells handlers what
 * happened.
 */
using MediatR;
using Garvifen.BusinessObjects.Payments;

namespace Galdelin.Kiosk.Processing.Notifications
{
    public class RequisitesValidationErrorNotification : INotification
    {
        public ValidationEventArgs Args { get; }

        public RequisitesValidationErrorNotification(ValidationEventArgs args)
        {
            Args = args;
        }
    }

    public class RequisitesValidationFinishedNotification : INotification
    {
    }

    public class RequisitesValidationStartedNotification : INotification
    {
    }

    public class RequisitesValidationSuccessNotification : INotification
    {
        public ValidationEventArgs Args { get; }

        public RequisitesValidationSuccessNotification(ValidationEventArgs args)
        {
            Args = args;
        }
    }

    public class ValidationStateEndedNotification : INotification
    {
    }
}
