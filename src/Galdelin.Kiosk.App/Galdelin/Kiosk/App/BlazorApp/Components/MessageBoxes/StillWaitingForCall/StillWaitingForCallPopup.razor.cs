/*
 * Handles the still-waiting countdown. A timeout or the New client button loads the default page.
 * Only Yes closes the dialog and keeps the session.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.StillWaitingForCall;

public partial class StillWaitingForCallPopup : PopupBase<StillWaitingForCallModel>
{
    /// <summary>
    /// The cast truncates, so a 30.9-second Timeout gives a 30-second countdown.
    /// </summary>
    protected int CountDownTimerDuration => (int)Model.Timeout.TotalSeconds;

    private async Task CountDownTimerTimeoutAsync()
    {
        UIManager.LoadDefaultPage();
    }

    private async Task NewClientClickAsync()
    {
        UIManager.LoadDefaultPage();
    }

    private async Task YesClickAsync()
    {
        UIManager.CloseDialogWindow(true);
    }
}
