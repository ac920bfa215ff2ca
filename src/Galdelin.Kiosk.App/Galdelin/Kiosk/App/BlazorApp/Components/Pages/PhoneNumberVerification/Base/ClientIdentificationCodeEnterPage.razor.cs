/*
 * Shared base for pages where the customer enters a confirmation code; it ties a page timer, a
 * message poller and the code input to the validation flow. OnNext submits a code, either from the
 * Next button or automatically from OnInputComplete; it stops the timer and poller and starts a
 * validate_otp_code_ft request. ValidationChanged restarts the timer and the poller after each
 * status that is not final. The timer callbacks show waiting popups, offer a recall, or move to
 * SMS once SendSMSAfterAttempt attempts are reached.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers.Wrappers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.Validation;
using Garvifen.BusinessObjects.Payments;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;

public class ClientIdentificationCodeEnterPage : ClientIdentificationEnterPage
{
    /// <summary>
    /// Timeout, 180 seconds, is what OnTimePassed hands to UIManager.StartTimer; the on-page timer
    /// uses CurrentTimeout instead.
    /// </summary>
    public override int Timeout => 180;

    [Inject]
    public IInputMediator InputMediator { get; set; }
    [Inject]
    public MessagePollerWrapper MessagePoller { get; set; }

    [Parameter]
    public bool InputComplete { get; set; } = false;
    public int? OverrideTimerUid { get; set; } = null;
    public bool ReCallButtonEnabled { get; set; } = false;
    public bool AllowRecall { get; set; } = false;
    protected override bool IsNextButtonDisabled => !InputComplete;
    protected CodeInput Code { get; set; }
    protected PageTimer Timer { get; set; }
    /// <summary>
    /// Gets current timeout in seconds from <see cref="KioskPropertyKeys.SMSConfirmationTimeout"/> kiosk property.
    /// </summary>
    public int CurrentTimeout => KioskPropertyProvider.GetInt(KioskPropertyKeys.SMSConfirmationTimeout, 120);
    /// <summary>
    /// Database flag that contains information about whether to complete input by itself
    /// </summary>
    public virtual bool UseAutoComplete => KioskPropertyProvider.GetBool(KioskPropertyKeys.UseAutoCompleteForSmsCode);
    /// <summary>
    /// Database setting that indicates after how many attempts client can recieve sms if agrees with the call
    /// </summary>
    protected int SendSMSAfterAttempt => KioskPropertyProvider.GetInt(KioskPropertyKeys.SendSMSAfterUnsuccessfulLogin, 3);
    /// <summary>
    /// Database setting that indicates whether client can recieve sms if not agrees with the call
    /// </summary>
    protected bool SendSMSIfDisagreeWithCall => KioskPropertyProvider.GetBool(KioskPropertyKeys.SendSMSIfNoSelectCallMethod);
    /// <summary>
    /// Subclasses can return true to restart the timer from full after every recall confirmation,
    /// including the first one.
    /// </summary>
    protected virtual bool RestartRecallTimerAfterValidation => false;
    /// <summary>
    /// Holds the text submitted by the last OnNext; OnInputComplete compares against it so that an
    /// unchanged code is not auto-submitted twice.
    /// </summary>
    protected string LastValidatedCode { get; set; }

    protected override async Task OnLoadedAsync()
    {
        Timer.Start();
        await base.OnLoadedAsync();
    }

    /// <inheritdoc/>
    public override async Task<bool> ValidationFailed(ValidationEventArgs args)
    {
        if (UseAutoComplete)
        {
            // InvokeAsync runs the clearing on the component's renderer synchronization context.
            await InvokeAsync(async () =>
            {
                if (Code != null)
                {
                    await Code.ClearAll();
                }
            });
        }

        return await base.ValidationFailed(args);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Starts timer
    /// Auto starts SMS poller
    /// </remarks>
    public override async Task ValidationChanged(ValidationStatus status, ValidationEventArgs args)
    {
        await base.ValidationChanged(status, args);

        // A generate_otp_code_ft request, or a success after the client is confirmed, leaves the
        // timer and the poller untouched.
        if (args?.ValidationParameters.RequestType == "generate_otp_code_ft" ||
            (status == ValidationStatus.Success && (ClienveldeNix.GetValueFor<string>("client_confirmed") == "1")))
        {
            return;
        }

        // restart timer after recall recceived
        if (args.ValidationParameters?.RequestType == "confirm_ft_recall")
        {
            UpdateParams();
            // With more than one attempt, or when RestartRecallTimerAfterValidation is true, the
            // timer restarts from full; with exactly one attempt it resumes where it paused and
            // OverrideTimerUid is set; with zero attempts it is left as it is.
            if (NumberOfAttempts > 1 || RestartRecallTimerAfterValidation)
            {
                Timer.Start();
            }
            else if (NumberOfAttempts == 1)
            {
                OverrideTimerUid = 2639;
                Timer.Resume();
            }
        }
        else
        {
            Timer.Start();
        }

        // Every path that did not return early starts the poller, including a recall confirmation
        // that left the timer unchanged.
        await MessagePoller.StartAsync();
    }
    /// <summary>
    /// Performs page action according to logic.
    /// </summary>
    protected virtual async Task OnNext()
    {
        Timer.Stop();
        await MessagePoller.StopAsync();
        // The code is recorded before validation begins, so OnInputComplete will not resubmit the
        // same text while it is being checked or after it has failed.
        LastValidatedCode = Code?.Text;
        RequisitesValidator.BeginValidate(new ValidationParam("validate_otp_code_ft") { DoNotCloseValidationScreen = true });
    }
    protected virtual Task OnBack()
    {
        ClienveldeNix.Remove("otp_code_ft");
        return WindowCommands.BackCommandUpdateCnsAndBackCommand();
    }
    protected virtual async Task OnHalfTimePassed()
    {
        // Integer division: a 120-second timeout gives 60, and 75 gives 37.
        UIManager.ShowStillWaitingForCallPopup(CurrentTimeout / 2);
    }
    protected virtual async Task OnTimePassed()
    {
        // With the default SendSMSAfterAttempt of 3, NumberOfAttempts 2 enables recall and shows
        // the method choice, while 3 with recall not yet enabled takes the SMS branch.
        if (NumberOfAttempts >= SendSMSAfterAttempt && !ReCallButtonEnabled)
        {
            // The condition reduces to IsAgreed or SendSMSIfDisagreeWithCall.
            if (IsAgreed || (!IsAgreed && SendSMSIfDisagreeWithCall))
            {
                UIManager.StartTimer(Timeout);
                // MessagePoller.StopAsync is handed to the popup as its callback.
                UIManager.ShowNoCallIsReceivedPopup(30, MessagePoller.StopAsync);
            }
            else
            {
                UIManager.ShowOtpResendLimitPopup(30);
            }
        }
        else
        {
            // While this flag stays set, a later expiry takes this recall branch even when enough
            // attempts have been made; RecallInternal clears it.
            ReCallButtonEnabled = true;
            await ShowChooseMethodPopup();
        }
    }
    protected override async Task OnInputComplete()
    {
        await base.OnInputComplete();
        if (UseAutoComplete)
        {
            // Comparing with LastValidatedCode stops a re-completion with the same text, for
            // example a 1234 that was just rejected, from being sent again.
            if (Code?.Text != LastValidatedCode)
            {
                await OnNext();
            }
        }
    }
    protected override async Task Recall()
    {
        await base.Recall();
    }
    protected override async Task RecallInternal()
    {
        // Polling stops and the recall button is disabled before the base recall runs.
        await MessagePoller.StopAsync();
        ReCallButtonEnabled = false;
        await base.RecallInternal();
    }
    public override async ValueTask DisposeAsync()
    {
        // Disposes the poller when it is present, then the base page.
        if (MessagePoller != null)
        {
            await MessagePoller.DisposeAsync();
        }
        await base.DisposeAsync();
    }
}
