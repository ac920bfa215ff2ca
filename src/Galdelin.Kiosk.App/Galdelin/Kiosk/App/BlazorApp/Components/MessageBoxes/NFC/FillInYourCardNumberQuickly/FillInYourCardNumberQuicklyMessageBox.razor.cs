/*
 * Handles the three exits from the NFC card-number prompt: try, enter by hand and close each log
 * the choice, await the model's callback (OnOk for try, OnClose for the other two), then either
 * load the default page or close this dialog through UIManager.
 */
using Microsoft.AspNetCore.Components.Web;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.NFC.FillInYourCardNumberQuickly;

public partial class FillInYourCardNumberQuicklyMessageBox : PopupBase<FillInYourCardNumberQuicklyModel>
{
    #region Methods

    #region Private

    private async Task TryItAsync()
    {
        Logger.LogInformation("Клієнт обрав варіант 'Спробувати зчитатати номер картки через NFC'.");

        // Awaited before any navigation, so the callback's work finishes while this dialog is
        // still the open window.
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

    private async Task EnterByYourself()
    {
        Logger.LogInformation("Клієнт обрав варіант 'Ввести номер самостійно'.");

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

    private async Task Close()
    {
        Logger.LogInformation("Клієнт обрав закрив вікно.");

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

    #endregion

    #region Public

    /// <summary>
    /// With ReturnToDefaultPage set, the timeout replaces the page at once and returns a completed
    /// task, so neither OnClose nor the base timeout handling runs.
    /// </summary>
    public override Task OnTimeout()
    {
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
