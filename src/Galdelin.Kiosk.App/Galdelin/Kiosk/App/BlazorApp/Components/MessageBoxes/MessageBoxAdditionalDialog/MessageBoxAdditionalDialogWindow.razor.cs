/*
 * Yes/no message box with an optional third action. The model adds a label and a callback for that
 * action, and the markup shows its button only when the callback has a delegate. Every button
 * handler first awaits its own model callback and then leaves the dialog in the same way.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxAdditionalDialog;

using Extensions;
using GlobalComponents.Translator;
using MessageBoxDialog;
using Microsoft.AspNetCore.Components;

public class MessageBoxAdditionalDialogWindowModel : MessageBoxDialogWindowModel
{
    public string AdditionalBtnText { get; set; }

    /// <summary>
    /// Whether this callback is bound decides if the extra button is rendered; AdditionalBtnText is
    /// passed to Translate as the message for that button.
    /// </summary>
    public EventCallback OnApproveAdditional { get; set; }
}

public partial class MessageBoxAdditionalDialogWindow
{
    private async Task Close()
    {
        await Model.OnClose.SafeInvokeAsync();

        // ReturnToDefaultPage chooses between loading the default page and closing only this
        // dialog, which is identified by its model; Ok, ApproveAdditional and Reject repeat this
        // branch.
        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(Model);
        }
    }

    private async Task Ok()
    {
        await Model.OnOk.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(Model);
        }
    }

    private async Task ApproveAdditional()
    {
        await Model.OnApproveAdditional.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(Model);
        }
    }

    private async Task Reject()
    {
        await Model.OnReject.SafeInvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(Model);
        }
    }

    /// <summary>
    /// With ReturnToDefaultPage set, the default page is loaded and the base timeout handling is
    /// skipped entirely.
    /// </summary>
    public override Task OnTimeout()
    {
        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
            return Task.CompletedTask;
        }

        return base.OnTimeout();
    }
}
