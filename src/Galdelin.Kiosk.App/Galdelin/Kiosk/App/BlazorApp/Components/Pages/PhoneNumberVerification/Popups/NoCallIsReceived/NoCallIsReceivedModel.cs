/*
 * Carries no data of its own; the popup uses only the base model's OnOk and OnClose callbacks.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.NoCallIsReceived
{
    public class NoCallIsReceivedModel : BasePopupModel
    {
    }
}
