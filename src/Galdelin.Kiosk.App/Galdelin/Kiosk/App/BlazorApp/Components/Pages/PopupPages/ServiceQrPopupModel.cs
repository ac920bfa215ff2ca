/*
 * Empty model type that gives ServiceQrPopup its own PopupBase type argument.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PopupPages;

public class ServiceQrPopupModel : BasePopupModel
{
}
