/*
 * Fills the name input from the surname, first name and patronymic already stored on the payment,
 * then writes the typed name back when the customer presses Next. The provider's
 * UseSingleFieldFullNameInput flag chooses between one text box and three grouped fields, and it
 * must agree with the markup, which renders only that input. Whichever input is not rendered keeps
 * a null reference. Next is disabled until the input raises IsCompleteChanged with true, which
 * sets InputComplete.
 */
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TreepleGrouped;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Interfaces.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Middleware.EnterFullName;

[Route("/Middleware/EnterFullNamePage")]
[Layout(typeof(ServicePageLayout))]
public partial class EnterFullNamePage : ConfirmEnterPageBase
{
    private TreepleGroupedInput? _input;
    private ExtTextBox? _singleInput;

    [Inject]
    public IFullNameDataProvider FullNameData { get; set; } = default!;

    /// <summary>
    /// Falls back to "&gt;" when the grouped input is absent, which is the same TextSeparator the
    /// markup passes to it.
    /// </summary>
    private string _seprator => _input?.TextSeparator ?? ">";

    [Parameter]
    public bool InputComplete { get; set; }

    [Parameter]
    public EventCallback<bool> IsInputCompleteChanged { get; set; }

    protected override bool IsNextButtonDisabled => !InputComplete;

    protected override async Task OnLoadedAsync()
    {
        await base.OnLoadedAsync();

        string surname = ClienveldeNix.GetValueFor<string>("payer_surname").SafeString();
        string firstName = ClienveldeNix.GetValueFor<string>("payer_first_name").SafeString();
        string patronymic = ClienveldeNix.GetValueFor<string>("payer_patronymic").SafeString();

        if (FullNameData.UseSingleFieldFullNameInput)
        {
            string fullName = FullNameInputRules.Join(surname, firstName, patronymic);

            // An empty joined name is skipped, so the text box keeps whatever it already holds.
            if (_singleInput is not null && !string.IsNullOrEmpty(fullName))
            {
                await _singleInput.SetContent(fullName);
            }

            return;
        }

        // Three groups in one string; for example "Shevchenko", "Taras" and "" become
        // "Shevchenko>Taras>". If the reference is not set yet, nothing is filled.
        _input?.SetContent(surname + _seprator + firstName + _seprator + patronymic);
    }

    private Task OnNext()
    {
        // The code below reads fio[0] to fio[2], so either branch must produce at least three
        // parts.
        string[] fio =
            FullNameData.UseSingleFieldFullNameInput
                ? FullNameInputRules.Split(_singleInput!.Content)
                : _input!.Text.Split(_seprator);

        // The grouped text "A>B>C" becomes "A B C"; the single-field text is rebuilt from its
        // three split parts.
        string fioReplaced =
            FullNameData.UseSingleFieldFullNameInput
                ? FullNameInputRules.Join(fio[0], fio[1], fio[2])
                : _input!.Text.Replace(_seprator, " ");

        string[]? hideDetails = fio?.Select(x => x.HideMiddle()).ToArray();

        Logger.LogInformation($"Клієнт ввів ПІБ ({string.Join(" ", hideDetails ?? [])}).");

        ClienveldeNix.UpdateUserInput("payer_fio", fioReplaced);
        ClienveldeNix.UpdateUserInput("payer_surname", fio[0]);
        ClienveldeNix.UpdateUserInput("payer_first_name", fio[1]);
        ClienveldeNix.UpdateUserInput("payer_patronymic", fio[2]);

        ClienveldeNix.Remove("need_enter_full_name");

        // Page parameters can supply their own next step; otherwise requisites validation begins.
        if (PageParamsBase?.OnNextAction is not null)
        {
            return PageParamsBase.OnNextAction.Invoke();
        }

        return RequisitesValidator.BeginValidateAsync();
    }

    public async Task OnBack()
    {
        Logger.LogInformation("Клієнт натиснув назад.");

        // With page parameters, their back action (or NavigateBack when it is absent) runs alone;
        // otherwise only the NavigateBack below runs.
        if (PageParamsBase is not null)
        {
            await PageParamsBase.OnBackAction.InvokeNullable(UIManager.NavigateBack);
            return;
        }

        UIManager.NavigateBack();
    }
}
