/*
 * Options for one account validation request: the request type, the language and flags that govern
 * the validation screen and the service state.
 */
namespace Garvifen.BusinessObjects.Validation
{
    public class ValidationParam
    {
        public const string DefaultRequestType = "ValidateAccount";

        /// <summary>
        /// Both constructors turn ShowValidationScreen on; the parameterless one leaves RequestType
        /// null rather than DefaultRequestType.
        /// </summary>
        public ValidationParam() { ShowValidationScreen = true; }

        public ValidationParam(string type) { ShowValidationScreen = true; RequestType = type; }

        public string RequestType { get; set; }

        public string CurrentLanguage { get; set; }

        public bool ShowValidationScreen { get; set; }

        /// <summary>
        /// Не закривати екрані провадження сервісу
        /// </summary>
        public bool DoNotCloseValidationScreen { get; set; }

        public bool OverrideServiceState { get; set; }

        /// <summary>
        /// Не повідомляти сторінку сервісу (відміняти) по окремим сервісам.
        /// </summary>
        public bool DoNotNotifyPage { get; set; }

        /// <summary>
        /// Only the request type appears in the text.
        /// </summary>
        public override string ToString()
        {
            return $"Request={RequestType}";
        }
    }
}
