/*
 * Chooses which verification step the popup shows: the markup renders the step-one card while
 * Model.IsFirstStep is true and the step-two card otherwise.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.DiiaQrInTwoStep;

public partial class DiiaQrInTwoStepPopup : DiiaBase<DiiaQrInTwoStepModel>
{
    protected override async Task OnInitializedAsync()
    {
        // When Model is null no step is set and only base initialization runs.
        if (Model != null)
        {
            /*
             * Определяем первый шаг по наличию переменной verification_id_first,
             * которую сохраняем на бэке при получении первого qr.
             */
            Model.IsFirstStep = !ClienveldeNix.HasNotNullVariable("verification_id_first");
        }

        // Runs last, so IsFirstStep is already set when base initialization starts.
        await base.OnInitializedAsync();
    }
}
