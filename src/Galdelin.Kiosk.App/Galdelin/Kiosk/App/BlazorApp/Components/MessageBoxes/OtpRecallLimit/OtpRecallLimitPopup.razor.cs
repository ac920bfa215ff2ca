/*
 * Popup model whose RedirectToHomeOnTimeout defaults to true, like the resend-limit model.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OtpRecallLimit
{
    public class OtpRecallLimitModel : BasePopupModel
    {
        public override bool RedirectToHomeOnTimeout { get; init; } = true;
    }
}
