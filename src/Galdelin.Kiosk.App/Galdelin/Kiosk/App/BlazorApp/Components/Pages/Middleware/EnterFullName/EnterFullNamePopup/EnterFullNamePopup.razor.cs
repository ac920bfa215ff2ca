/*
 * Collects the payer's full name in a popup and writes it into the current client payment. On load
 * it reads the stored surname, first name and patronymic and pre-fills either one text box or a
 * three-part grouped input, chosen by the provider's single-field flag. On Next it splits the
 * entry into three parts, logs them masked and stores both the parts and the joined name. It then
 * clears the entry flag, closes the dialog and starts requisites validation.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TreepleGrouped;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using MediatR;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Middleware.EnterFullName.EnterFullNamePopup;


public partial class EnterFullNamePopup : PopupBase<EnterFullNameModel>
{
    private TreepleGroupedInput? _input;
    private ExtTextBox? _singleInput;

    [Inject]
    public IMediator Mediator { get; set; } = default!;

    [Inject]
    public IClienveldeNixsContext ClienveldeNixsContext { get; set; } = default!;

    [Inject]
    public IRequisitesValidator RequisitesValidator { get; set; } = default!;

    [Inject]
    public IInputMediator InputMediator { get; set; } = default!;

    [Inject]
    public ILanguageContext LanguageContext { get; set; } = default!;

    [Inject]
    public IFullNameDataProvider FullNameData { get; set; } = default!;

    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;
    protected override bool NeedSyncContext => true;

    /// <summary>
    /// Falls back to "&gt;", the same separator the markup passes to the grouped input.
    /// </summary>
    private string _seprator => _input?.TextSeparator ?? ">";

    [Parameter]
    public bool InputComplete { get; set; }
    [Parameter]
    public EventCallback<bool> IsInputCompleteChanged { get; set; }
    /// <summary>
    /// InputComplete is bound to the active input's IsComplete, so Next stays disabled until its
    /// masks report completion.
    /// </summary>
    protected bool IsNextButtonDisabled => !InputComplete;

    protected override async Task OnLoadedAsync()
    {
        await base.OnLoadedAsync();

        var lastName = ClienveldeNix.GetValueFor<string>("payer_surname").SafeString();
        var firstName = ClienveldeNix.GetValueFor<string>("payer_first_name").SafeString();
        var middleName = ClienveldeNix.GetValueFor<string>("payer_patronymic").SafeString();

        if (FullNameData.UseSingleFieldFullNameInput)
        {
            // An empty joined value means nothing is stored yet, so the box is left untouched.
            var initialValue = FullNameInputRules.Join(lastName, firstName, middleName);
            if (_singleInput != null && !string.IsNullOrEmpty(initialValue))
            {
                await _singleInput.SetContent(initialValue);
            }
        }
        else
        {
            // The three stored parts become one string of groups, e.g. "A", "B" and "" give
            // "A>B>".
            _input?.SetContent(lastName + _seprator + firstName + _seprator + middleName);
        }
    }

    private Task OnNext()
    {
        // Later steps read the parts by position: surname, first name, patronymic.
        var fullName = FullNameData.UseSingleFieldFullNameInput
            ? FullNameInputRules.Split(_singleInput!.Content)
            : _input!.Text.Split(_seprator);

        // In grouped mode the separators become spaces, e.g. "A>B>C" gives "A B C".
        var fioStr = FullNameData.UseSingleFieldFullNameInput
            ? FullNameInputRules.Join(fullName[0], fullName[1], fullName[2])
            : _input!.Text.Replace(_seprator, " ");

        // Each part is masked before logging so the log never holds the name in clear.
        var maskedNames = fullName?.Select(x => x.HideMiddle()).ToArray();
        Logger.LogInformation($"Клієнт ввів ПІБ ({string.Join(" ", maskedNames)}).");

        ClienveldeNix.UpdateUserInput("payer_fio", fioStr);
        ClienveldeNix.UpdateUserInput("payer_surname", fullName[0]);
        ClienveldeNix.UpdateUserInput("payer_first_name", fullName[1]);
        ClienveldeNix.UpdateUserInput("payer_patronymic", fullName[2]);
        // Cleared only after all name fields are stored.
        ClienveldeNix.Remove("need_enter_full_name");

        // The OK callback is not awaited; the dialog closes and the validation task is returned to
        // the button.
        Model?.OnOk.InvokeAsync();
        UIManager.CloseDialogWindow(true);

        return RequisitesValidator.BeginValidateAsync();
    }

    public async Task OnBack()
    {
        Logger.LogInformation("Клієнт натиснув назад.");

        if (Model?.OnClose != null)
        {
            await Model.OnClose.InvokeAsync();
        }

        UIManager.CloseDialogWindow(Model!, true);
    }

    /// <summary>
    /// Same steps as OnBack, differing only in the logged message.
    /// </summary>
    public override async Task OnClose()
    {
        Logger.LogInformation("Клієнт закрив вікно.");

        if (Model?.OnClose is not null)
        {
            await Model.OnClose.InvokeAsync();
        }

        UIManager.CloseDialogWindow(Model!, true);
    }
}
