/*
 * Popup model for the change to a mobile account; it adds nothing to BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Mobile;

public class SelectMobileServiceModel : BasePopupModel
{
}
