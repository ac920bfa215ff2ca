/*
 * Turns the yes/no dialog's three buttons into callbacks: Ok awaits OnOk, Reject awaits OnReject,
 * and the close button awaits OnClose, so a caller that must tell a dismissal from a No has to set
 * both. After its callback, each button either loads the default page or closes the dialog with
 * its model, depending on ReturnToDefaultPage.
 */
using Microsoft.AspNetCore.Components.Web;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.Extensions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxDialog;

public partial class MessageBoxDialogWindow : PopupBase<MessageBoxDialogWindowModel>
{
    #region Methods

    #region Private

    private async Task Close()
    {
        await Model.OnClose.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            this.UIManager.LoadDefaultPage();
        }
        else
        {
            this.UIManager.CloseDialogWindow(Model);
        }
    }

    private async Task Ok()
    {
        await Model.OnOk.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            this.UIManager.LoadDefaultPage();
        }
        else
        {
            this.UIManager.CloseDialogWindow(Model);
        }
    }

    private async Task Reject()
    {
        await Model.OnReject.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            this.UIManager.LoadDefaultPage();
        }
        else
        {
            this.UIManager.CloseDialogWindow(Model);
        }
    }



    #endregion

    #region Public

    /// <summary>
    /// Invokes on page timeout.
    /// </summary>
    public override Task OnTimeout()
    {
        // With ReturnToDefaultPage set, no callback is awaited: the page is replaced and the base
        // handler is skipped.
        if (Model.ReturnToDefaultPage)
        {
            this.UIManager.LoadDefaultPage();

            return Task.CompletedTask;
        }

        return base.OnTimeout();
    }

    #endregion

    #endregion
}
