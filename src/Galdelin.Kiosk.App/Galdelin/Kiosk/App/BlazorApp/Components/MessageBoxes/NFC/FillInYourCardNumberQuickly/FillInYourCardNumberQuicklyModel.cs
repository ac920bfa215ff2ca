using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.NFC.FillInYourCardNumberQuickly;

/// <summary>
/// Model for message box.
/// </summary>
public class FillInYourCardNumberQuicklyModel : BasePopupModel
{
}
