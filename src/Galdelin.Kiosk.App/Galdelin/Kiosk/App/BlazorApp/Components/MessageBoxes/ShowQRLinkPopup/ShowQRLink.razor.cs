/*
 * QR popup whose timeout may send the kiosk home instead of taking the base popup's timeout
 * action.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ShowQRLinkPopup;

public partial class ShowQRLink : PopupBase<ShowQRLinkModel>
{
    public override Task OnTimeout()
    {
        // When ReturnToDefaultPage is set, the base OnTimeout is skipped entirely.
        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
            return Task.CompletedTask;
        }

        return base.OnTimeout();
    }
}
