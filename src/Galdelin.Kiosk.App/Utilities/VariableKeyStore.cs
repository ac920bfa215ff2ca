/*
 * Holds string constants used as keys for validation messages, display data and error codes. Being
 * const, they are compiled into callers, so changing a value requires rebuilding those callers.
 */
namespace Utilities;

public static class VariableKeyStore
{
    public const string ValidationMessageKey = "validate_message";

    public const string MessageBoxErrorValidationMessage = "message_box_error_validation_message";

    public const string DisplayDataKey = "_display_data_";


    public const string ErrorCode = "error_code";


    public const string UseValidationErrorMessageBox = "use_validation_error_message_box";

    public const string ValidationErrorIsInfoMessage = "validation_error_is_info_message";
}
