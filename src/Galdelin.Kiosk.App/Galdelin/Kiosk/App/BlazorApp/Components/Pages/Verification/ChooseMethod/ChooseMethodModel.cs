/*
 * Empty popup model for the verification method chooser.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.ChooseMethod;

public class ChooseMethodModel : BasePopupModel
{
}
