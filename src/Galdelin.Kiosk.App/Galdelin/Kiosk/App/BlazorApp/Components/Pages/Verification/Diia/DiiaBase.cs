/*
 * Base of the Diia QR popups. It runs the chosen verification method through the verification
 * page service: the service asks the server for the method's fields, whose QR property carries the
 * Diia deep link shown as QR, and polls the server with it until the customer has passed the step
 * in the app; the service then opens the next step or completes the verification. The countdown
 * runs for the QR code's validity period (the popup's own timeout when the server gives none).
 * When it ends, the popup offers a fresh QR code if the model allows a refresh, and closes
 * otherwise.
 */
using System.ComponentModel;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.ModelParameters.ModelParametersBase;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia;

public class DiiaBase<TModel> : PopupBase<TModel>
    where TModel : BaseDiiaModel
{
    [Inject] protected VerificationGenericPageService VerificationService { get; set; }

    [Inject] protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    protected TimerControl Timer { get; set; }

    protected QrInput QrInput { get; private set; }

    protected string QR => QrInput?.Value;

    protected bool NeedRefreshQr { get; private set; }

    protected int DiiaQrTimeoutInSeconds =>
        QrInput?.QrValidityPeriod ?? (int)Model.Timeout.TotalSeconds - 5;

    protected string ClientFullName =>
        ClienveldeNixsContext.VerificationInfo?.ClientName ??
        ClienveldeNixsContext.GlobalVariables.ValueFor<string>("ClientName");

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        VerificationService.InputsChanged += OnInputsChanged;
        await VerificationService.BindToComponent(this);
        await VerificationService.InitVerification(Model.VerificationMethodModel);
        await VerificationService.Initialize();
    }

    private void OnInputsChanged(object sender, EventArgs args)
    {
        QrInput = VerificationService.Inputs.OfType<QrInput>().FirstOrDefault();
        StateHasChangedOnUi();
    }

    protected async Task OnTimerPassed()
    {
        if (!Model.UseRefreshQr)
        {
            await OnClose();
            return;
        }

        NeedRefreshQr = true;
        StateHasChangedOnUi();
    }

    protected async Task RefreshQrAsync()
    {
        NeedRefreshQr = false;
        QrInput = null;
        await VerificationService.Initialize();
        UIManager.StartTimer(DiiaQrTimeoutInSeconds + 5);
        Timer?.Start(DiiaQrTimeoutInSeconds);
    }

    public override async ValueTask DisposeAsync()
    {
        VerificationService.InputsChanged -= OnInputsChanged;
        await VerificationService.DisposeAsync();
        await base.DisposeAsync();
    }
}
