/*
 * Base class for the refund popups that runs a refund request on a background task and reacts to
 * its outcome. It first shows the validation window and starts the timer, then awaits the supplied
 * request. A response with Result true closes the popup, then goes to the complete callback. A failed response, a null
 * response or an exception shows a translated message box. The optional error callback then
 * decides whether the popup closes. Subclasses get the injected refund context and payment client.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.RefundPaymentData;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.Base;

public class BaseRefundPopup<TModel>  : PopupBase<TModel> where TModel: BasePopupModel
{
    /// <summary>
    /// Filled by Blazor injection. The confirmation popup stores the chosen PayId here.
    /// </summary>
    [Inject] public IRefundContext RefundContext { get; set; } = null!;
    [Inject] public IRefundPaymentClient RefundPaymentClient { get; set; } = null!;

    /// <summary>
    /// Turns on the single-line header and signals the change before the base override runs.
    /// </summary>
    protected override void OverrideComponentParams()
    {
        ComponentParams.UseSingleLineHeader = true;
        ComponentParams.OnNeedChanges();
        base.OverrideComponentParams();
    }

    protected async Task SendRefundRequestAsync<TResponse>(Func<Task<TResponse>> sendRequest,
            Func<TResponse,Task> complete, Func<TResponse, bool?>? error = null,
        CancellationToken token = default) where TResponse : BaseRefundResponse
    {
        UIManager.ShowValidationWindow();
        UIManager.StartTimer();
        // The task is not awaited, so the method returns as soon as the request is queued. All
        // failures must therefore be handled inside the lambda.
        _ = Task.Run(async () =>
        {
            // Starts true, so an exception before the response closes the popup in the finally block.
            var needClose = true;
            try
            {
                var result = await sendRequest();
                if (result != null)
                {
                    if (result.Result)
                    {
                        // This popup closes before the next step opens its own popup (a later
                        // close would clear that one too).
                        needClose = false;
                        UIManager.CloseDialogWindow(Model, true);
                        await complete.InvokeNullable(result);
                    }
                    else
                    {
                        // Falls back to a fixed warning text when the response has no Error.
                        Logger.LogWarning(result.Error ?? $"Помилка під час запиту на відкликання платежу");
                        // The response's own ErrorMessage is preferred. The generic RefundFailed
                        // text is shown only when that message is null or empty.
                        if (!string.IsNullOrEmpty(result.ErrorMessage))
                            UIManager.ShowInfoMessageBoxWithTryTranslate(result.ErrorMessage,
                                closeAction: () => Unload(result));
                        else
                            UIManager.ShowInfoMessageBoxWithTryTranslate(NotTranslatedMessageExtension.NotTranslatedMessage.RefundFailed.ToString()!,
                                closeAction: () => Unload(result));
                        // With no error callback, or one returning null or false, the popup stays
                        // open. The message box's close callback can still end it.
                        needClose = error?.Invoke(result) ?? false;
                    }
                }
                else
                {
                    UIManager.ShowInfoMessageBoxWithTryTranslate(NotTranslatedMessageExtension.NotTranslatedMessage.RefundFailed.ToString()!);
                    needClose = error?.Invoke(result!) ?? false;
                }
            }catch (Exception e)
            {
                Logger.Error(e);
                UIManager.ShowInfoMessageBoxWithTryTranslate(NotTranslatedMessageExtension.NotTranslatedMessage.RefundFailed.ToString()!);
                // On an exception the error callback receives default, not a response.
                needClose = error?.Invoke(default!) ?? false;
            }
            finally
            {
                if (needClose)
                    UIManager.CloseDialogWindow(Model, true);
            }
        });
    }

    /// <summary>
    /// Runs when the failure message box is closed. It ends the dialog only when NeedEndRefund is
    /// true; null counts as false.
    /// </summary>
    private Task Unload(BaseRefundResponse response)
    {
        if (response.NeedEndRefund.GetValueOrDefault()) 
            UIManager.CloseDialogWindow(Model, true);
        return Task.CompletedTask;
    }

    protected override bool NeedSyncContext { get; } = true;
}
