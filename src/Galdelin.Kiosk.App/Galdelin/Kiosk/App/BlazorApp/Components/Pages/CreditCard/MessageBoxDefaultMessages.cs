/*
 * Texts of the messages the card page shows when it has no translated text for them.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CreditCard;

public static class MessageBoxDefaultMessages
{
    public const string CardNumberIsIncorrect = "Номер картки введено невірно. Перевірте його та введіть ще раз.";
}
