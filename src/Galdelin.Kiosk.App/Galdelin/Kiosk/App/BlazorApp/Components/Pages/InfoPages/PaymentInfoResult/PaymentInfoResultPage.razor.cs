/*
 * Loads verification method models when the page opens and routes a tapped method to its
 * verification step. Methods load only for a verification result that VerificationProcess allows,
 * after its limits are set. SelectMethodAsync shows a notice for type None and otherwise tries the
 * document-type page before the general verification page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Interfaces;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.PaymentInfoResult;

public partial class PaymentInfoResultPage : PageBase
{
    [Inject]
    public IVerificationMethodModelFactory MethodModelFactory { get; set; }

    [Inject]
    public IVerificationManager VerificationManager { get; set; }

    [Inject]
    public IVerificationProcess VerificationProcess { get; set; }

    /// <summary>
    /// Null when the page got params of another type, so reads go through the null-conditional
    /// operator.
    /// </summary>
    protected PaymentInfoResultPageParams Params => PageParamsBase as PaymentInfoResultPageParams;

    /// <summary>
    /// Stays null unless methods were loaded; the markup lists buttons only when it has items.
    /// </summary>
    public ICollection<VerificationMethodModel> VerificationMethods { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        var verification = Params?.Verification;

        if (verification != null && VerificationProcess.HandleIsVerificationAllowed(verification))
        {
            VerificationProcess.HandleSetVerificationLimits(verification);

            if (ClienveldeNixsContext.VerificationInfo?.VerificationMethods is { } methods && methods.HasItems())
            {
                await MethodModelFactory.CheckMultimediaAsync(methods);
                // Multimedia is checked first; the models are then built concurrently, and
                // Task.WhenAll keeps them in the order of methods.
                VerificationMethods = await Task.WhenAll(methods.Select(x => MethodModelFactory.GetVerificationMethodModelAsync(x)));
            }
        }
    }

    protected override void OverrideComponentParams()
    {
        ComponentParams.UseSingleLineHeader = true;
        ComponentParams.OnNeedChanges();

        base.OverrideComponentParams();
    }

    protected async Task SelectMethodAsync(VerificationMethodModel model)
    {
        // A None method opens no page; only the info message is shown.
        if (model.VerificationTypeId == (int)VerificationType.None)
        {
            UIManager.ShowInfoMessageBox(2141, 10);
            return;
        }

        Logger.LogInformation($"Обрано метод верифікації: '{LanguageContext.Translate(model?.TextHeader ?? 0)}'.");

        var isHandled = await VerificationManager.LoadSelectDocTypeVerificationPage(model);

        // When the document-type page took the model, the general page must not load too.
        if (isHandled)
            return;

        await VerificationManager.LoadVerificationPageOrDefault(model);
    }
}
