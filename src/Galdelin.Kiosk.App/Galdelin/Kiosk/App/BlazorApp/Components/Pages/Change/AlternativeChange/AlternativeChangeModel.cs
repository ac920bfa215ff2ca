/*
 * Adds no members and uses BasePopupModel's state as it stands.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.AlternativeChange;

public class AlternativeChangeModel : BasePopupModel
{
}
