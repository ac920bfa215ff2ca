/*
 * Value type pairing a validation status with the parameters of the request that produced it, plus
 * an optional message.
 */
namespace Garvifen.BusinessObjects.Validation
{
    public struct ValidationResult
    {
        public ValidationStatus Status;
        public ValidationParam Parameters;
        public string Message;

        /// <summary>
        /// Message is not set here and stays null.
        /// </summary>
        public ValidationResult(ValidationStatus status, ValidationParam parameters)
            : this()
        {
            this.Status = status;
            this.Parameters = parameters;
        }

        public override string ToString()
        {
            return "ValidationResult: " + Status.ToString();
        }
    }
}
