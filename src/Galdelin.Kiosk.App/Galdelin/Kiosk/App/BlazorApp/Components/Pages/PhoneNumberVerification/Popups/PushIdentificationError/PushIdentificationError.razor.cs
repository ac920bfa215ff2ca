/*
 * Declares the popup model for push identification errors; it adds no members.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.PushIdentificationError;

public class PushIdentificationErrorModel : BasePopupModel
{
}
