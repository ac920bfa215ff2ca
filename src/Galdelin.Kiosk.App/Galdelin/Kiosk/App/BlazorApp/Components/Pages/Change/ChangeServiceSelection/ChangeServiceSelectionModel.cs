/*
 * Popup model for the choice of where the change goes; it adds nothing to BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.ChangeServiceSelection;

public class ChangeServiceSelectionModel : BasePopupModel
{
}
