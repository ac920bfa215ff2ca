/*
 * Prefills the full-name inputs from the payer name parts already stored in ClienveldeNix. On Next
 * it writes the entered surname, first name and patronymic back, together with the joined
 * payer_fio. FullNameData.UseSingleFieldFullNameInput decides which input the markup renders, so
 * only one of _singleInput and _input is set, and every method branches on that same flag. Unless
 * a caller supplies OnNextTask, Next starts the validate_client_full_name request, and the
 * inherited ValidationFinished and ValidationCompleteInternal handle its outcome.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TreepleGrouped;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.EnterFullName;

public partial class EnterFullNamePage : ConfirmEnterPageBase
{
    [Inject] public IFullNameDataProvider FullNameData { get; set; }

    private TreepleGroupedInput _input;
    private ExtTextBox _singleInput;
    /// <summary>
    /// Falls back to "&gt;", the same TextSeparator the markup passes to the grouped input.
    /// </summary>
    private string _seprator => _input?.TextSeparator ?? ">";

    public Func<Task> OnNextTask { get; set; }

    public Func<Task> OnBackTask { get; set; }

    [Parameter] public bool InputComplete { get; set; }

    [Parameter] public EventCallback<bool> IsInputCompleteChanged { get; set; }

    /// <summary>
    /// InputComplete is bound to the active input's IsComplete, so Next stays disabled until that
    /// input reports completion.
    /// </summary>
    protected override bool IsNextButtonDisabled => !InputComplete;

    protected override bool HideServiceNameInHeader => true;

    protected override async Task OnLoadedAsync()
    {
        await base.OnLoadedAsync();

        var lastName = ClienveldeNix.GetValueFor<string>("payer_surname").SafeString();
        var firstName = ClienveldeNix.GetValueFor<string>("payer_first_name").SafeString();
        var middleName = ClienveldeNix.GetValueFor<string>("payer_patronymic").SafeString();

        if (FullNameData.UseSingleFieldFullNameInput)
        {
            // Join stops at the first empty part, so a stored surname with no first name prefills
            // just the surname; an empty result leaves the box untouched.
            var fullName = FullNameInputRules.Join(lastName, firstName, middleName);
            if (_singleInput is not null && !string.IsNullOrEmpty(fullName))
            {
                await _singleInput.SetContent(fullName);
            }
        }
        else
        {
            // Example: stored parts Ivanenko, Petro and an empty patronymic give
            // "Ivanenko>Petro>", so the grouped input receives all three slots even when some are
            // empty.
            _input?.SetContent(lastName + _seprator + firstName + _seprator + middleName);
        }
    }

    private Task OnNext()
    {
        // Both branches yield the parts in surname, first name, patronymic order;
        // FullNameInputRules.Split always returns three entries and keeps anything past the second
        // space in the third.
        var lastParts = FullNameData.UseSingleFieldFullNameInput
                           ? FullNameInputRules.Split(_singleInput.Content)
                           : _input.Text.Split(_seprator);

        // The single-field text is rejoined rather than stored as typed, which trims each part and
        // leaves exactly one space between them.
        var fullNameText = FullNameData.UseSingleFieldFullNameInput
                              ? FullNameInputRules.Join(lastParts[0], lastParts[1], lastParts[2])
                              : _input.Text.Replace(_seprator, " ");

        var lastPartsList = lastParts?.Select(x => x.HideMiddle('*')).ToArray();
        // Only the masked parts are logged, never fullNameText itself.
        Logger.LogInformation("Клієнт ввів ПІБ (" + string.Join(" ", lastPartsList) + ").");

        ClienveldeNix.UpdateUserInput("payer_fio", fullNameText);
        ClienveldeNix.UpdateUserInput("payer_surname", lastParts[0]);
        ClienveldeNix.UpdateUserInput("payer_first_name", lastParts[1]);
        ClienveldeNix.UpdateUserInput("payer_patronymic", lastParts[2]);
        ClienveldeNix.Remove("need_enter_full_name");

        // When a caller sets OnNextTask it takes over completely, and no validation is started
        // here.
        if (OnNextTask != null) return OnNextTask();

        // The result comes back through ValidationFinished and ValidationCompleteInternal, which
        // match on the request name validate_client_full_name.
        this.RequisitesValidator.BeginValidate(new("validate_client_full_name") { DoNotCloseValidationScreen = true });
        return Task.CompletedTask;
    }

    private async Task OnBack()
    {
        Logger.LogInformation("Клієнт натиснув назад.");
        // The optional OnBackTask runs first, then the page navigates back in every case.
        await OnBackTask.InvokeNullable();
        this.UIManager.NavigateBack();
    }
}
