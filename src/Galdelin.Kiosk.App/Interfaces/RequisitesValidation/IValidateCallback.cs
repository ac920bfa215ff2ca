/*
 * Callback that receives a validation status change with its parameters; the message defaults to
 * null.
 */
using Garvifen.BusinessObjects.Validation;

namespace Interfaces.RequisitesValidation
{
    public interface IValidateCallback
    {
        void ValidationChanged(ValidationStatus status, ValidationParam parameters, string message = null);
    }
}
