/*
 * Closes the info or error box in one of two ways: the close button awaits OnClose and the
 * continue button awaits OnOk. After that, both load the default page when ReturnToDefaultPage is
 * set, or otherwise close the dialog through UIManager.
 */
using Microsoft.AspNetCore.Components.Web;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.Extensions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxInfo;

public partial class MessageBoxInfo : PopupBase<MessageBoxInfoModel>
{
    #region Declarations


    #endregion

    #region Properties


    #endregion

    #region Constructors


    #endregion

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
            // Positional form of the same call Close makes: the model, and true for
            // invokePreviousCallback.
            this.UIManager.CloseDialogWindow(Model, true);
        }
    }

    #endregion
    #region Public

    public override Task OnTimeout()
    {
        if (Model.ReturnToDefaultPage)
        {
            // A timeout here runs neither OnOk nor OnClose.
            this.UIManager.LoadDefaultPage();
            return Task.CompletedTask;
        }

        return base.OnTimeout();
    }

    #endregion

    #endregion
}
