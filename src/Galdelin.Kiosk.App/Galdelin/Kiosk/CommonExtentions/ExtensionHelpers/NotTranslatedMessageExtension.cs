/*
 * Messages the refund popups show by key: the key is the member's name, which the language
 * context translates when it knows it and shows as it is otherwise.
 */
namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

public static class NotTranslatedMessageExtension
{
    public enum NotTranslatedMessage
    {
        RefundFailed
    }
}
