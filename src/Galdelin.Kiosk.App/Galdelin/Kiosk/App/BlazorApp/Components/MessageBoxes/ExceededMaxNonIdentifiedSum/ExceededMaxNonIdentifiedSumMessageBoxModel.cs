/*
 * A pop-up model that adds nothing to BasePopupModel and serves only as a distinct type.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ExceededMaxNonIdentifiedSum
{
    public class ExceededMaxNonIdentifiedSumMessageBoxModel : BasePopupModel
    {
    }
}
