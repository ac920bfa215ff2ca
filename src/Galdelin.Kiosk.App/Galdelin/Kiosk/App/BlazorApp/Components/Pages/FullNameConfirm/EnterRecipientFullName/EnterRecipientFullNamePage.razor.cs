/*
 * A kiosk page that collects the recipient's name, either as one free-text box or as a three-part
 * grouped input, depending on FullNameData.UseSingleFieldFullNameInput. OnLoadedAsync fills the
 * active input from the surname, first name and patronymic already stored on ClienveldeNix. OnNext
 * splits the entry back into those three parts, stores them with a joined form and logs masked
 * copies. It then either hands off to OnNextTask or starts the validate_recipient_full_name
 * request. ValidationFinished and ValidationCompleteInternal react to the
 * recipient_full_name_comfirmed flag by opening further pages, validating the service or routing
 * onward. The markup is built by hand, with the buttons and the header pushed into layout
 * sections.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TreepleGrouped;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.EnterRecipientFullName;

[Layout(typeof(ServicePageLayout))]
[Route("/FullNameConfirm/EnterRecipientFullName")]
public class EnterRecipientFullNamePage : ConfirmEnterPageBase
{
    /// <summary>
    /// Added as a bare attribute on every element this page renders, so the page's isolated CSS
    /// selectors match them.
    /// </summary>
    private const string CssScope = "b-eilx42tl8j";

    /// <summary>
    /// Captured through component references during rendering, so both stay null until the first
    /// render. Only the field for the active input mode is ever assigned.
    /// </summary>
    private TreepleGroupedInput _input;
    private ExtTextBox _singleInput;
    
    [Inject]
    public IFullNameDataProvider FullNameData { get; set; } = null!;

    /// <summary>
    /// Falls back to "&gt;" while the grouped input is not yet captured. That is the same value
    /// passed as TextSeparator when rendering, so splitting and joining agree either way.
    /// </summary>
    private string _seprator => _input?.TextSeparator ?? ">";

    /// <summary>
    /// An optional hook: when it is set, OnNext returns it in place of starting the full-name
    /// validation.
    /// </summary>
    public Func<Task> OnNextTask { get; set; }
    /// <summary>
    /// Awaited in OnBack before the page navigates back.
    /// </summary>
    public Func<Task> OnBackTask { get; set; }

    [Parameter]
    public bool InputComplete { get; set; }

    [Parameter]
    public EventCallback<bool> IsInputCompleteChanged { get; set; }

    protected override bool IsNextButtonDisabled
    {
        get { return !InputComplete; }
    }

    protected override bool HideServiceNameInHeader
    {
        get { return true; }
    }

    protected override async Task OnLoadedAsync()
    {
        await base.OnLoadedAsync();
        var surname = ClienveldeNix.GetValueFor<string>("recipient_surname").SafeString();
        var firstName = ClienveldeNix.GetValueFor<string>("recipient_first_name").SafeString();
        var patronymic = ClienveldeNix.GetValueFor<string>("recipient_patronymic").SafeString();

        if (FullNameData.UseSingleFieldFullNameInput)
        {
            // Skipped when the joined result is empty, so a payment with no stored name leaves the
            // box untouched.
            var singleFieldFullName = FullNameInputRules.Join(surname, firstName, patronymic);

            if (_singleInput is not null && !string.IsNullOrEmpty(singleFieldFullName))
                await _singleInput.SetContent(singleFieldFullName);
        }
        else
        {
            // The grouped input takes one string with the parts separated, for example surname
            // "S", first name "F" and patronymic "P" give "S>F>P". The null-conditional skips this
            // if the input is not captured yet.
            _input?.SetContent(surname + _seprator + firstName + _seprator + patronymic);
        }
    }

    private Task OnNext()
    {
        // Indexes 0 to 2 are read below, so the entry must yield at least three parts. Next only
        // becomes enabled after the child input reports completion.
        var parts = FullNameData.UseSingleFieldFullNameInput
            ? FullNameInputRules.Split(_singleInput.Content)
            : _input.Text.Split(_seprator);
        // In grouped mode the joined form just swaps separators for spaces: "S>F>P" becomes "S F
        // P".
        var fio = FullNameData.UseSingleFieldFullNameInput
            ? FullNameInputRules.Join(parts[0], parts[1], parts[2])
            : _input.Text.Replace(_seprator, " ");
        
        // Only masked copies of the parts reach the log, never the plain name.
        var safeFio = parts?.Select(x => x.HideMiddle()).ToArray();
        Logger.LogInformation("Клієнт ввів ПІБ отримувача (" + string.Join(" ", safeFio) + ").");

        // Stores the joined name and each part separately. The three part keys are the same ones
        // OnLoadedAsync reads to refill the input when the page is shown again.
        ClienveldeNix.UpdateUserInput("recipient_fio", fio);
        ClienveldeNix.UpdateUserInput("recipient_surname", parts[0]);
        ClienveldeNix.UpdateUserInput("recipient_first_name", parts[1]);
        ClienveldeNix.UpdateUserInput("recipient_patronymic", parts[2]);

        if (OnNextTask is not null)
            return OnNextTask();

        // DoNotCloseValidationScreen keeps the validation screen up, so ValidationFinished can
        // decide where to go next.
        RequisitesValidator.BeginValidate(new ValidationParam("validate_recipient_full_name")
        {
            DoNotCloseValidationScreen = true
        });
        return Task.CompletedTask;
    }

    private async Task OnBack()
    {
        Logger.LogInformation("Клієнт натиснув назад.");

        await OnBackTask.InvokeNullable();

        UIManager.NavigateBack();
    }

    /// <summary>
    /// Returning false leaves the result for other handling. ValidateAccount results are always
    /// passed over here and are handled in ValidationCompleteInternal.
    /// </summary>
    public override async Task<bool> ValidationFinished(ValidationEventArgs args)
    {
        if (args.ValidationParameters.RequestType == "ValidateAccount")
            return false;
        
        // The confirmed path needs both a successful result and the flag equal to "1".
        if (args.ValidateResult && ClienveldeNix.GetValueFor<string>("recipient_full_name_comfirmed") == "1")
        {
            // Only the presence of this variable matters, not its value.
            var doNotValidateAfterClientConfirmed =
                ClienveldeNix.HasVariable("do_not_validate_after_client_confirmed");
            Logger.LogInformation("Клієнт пройшов ідентифікацію ПІБ отримувача, " +
                                  $"{(doNotValidateAfterClientConfirmed ? "не йдемо на валідацію по ознаці DoNotValidateAfterClientConfirmed." : "йдeмо на валідацію сервісу...")}");
            ClienveldeNixsContext.FillClientFullname();

            // Evaluation short-circuits. Pages named by validation variables come first, and the
            // additional-information page is tried only when HasRequiredPages is true. If either
            // opens, the method returns false and the service validation is left for later.
            bool windowCalledFromNext = await UIManager.LoadPageFromValidationVariables(ClienveldeNix) ||
                                        (HasRequiredPages &&
                                         await LoadAdditionalInformationEntryPage());

            if (windowCalledFromNext)
                return false;

            if (!doNotValidateAfterClientConfirmed)
                ValidateService();

            return true;
        }

        // A failed or unconfirmed check uses the same page-loading order. Only when nothing opens
        // is the dialog closed and the base handling used.
        if (await UIManager.LoadPageFromValidationVariables(ClienveldeNix) ||
            (HasRequiredPages && await LoadAdditionalInformationEntryPage()))
            return false;

        CloseDialogWindow(args);

        return await base.ValidationFinished(args);
    }

    /// <summary>
    /// Runs after the recipient's date of birth is entered. It shows the validation window, steps
    /// back, then re-runs the full-name validation with the validation screen kept open.
    /// </summary>
    protected override async Task EnterDateOfBirth()
    {
        UIManager.ShowValidationWindow();
        Logger.LogInformation("Клієнт ввів дату народження отримувача (" +
                              ClienveldeNix.GetValueFor<string>("date_of_birth_recipient") + ").");

        UIManager.NavigateBack(false);

        RequisitesValidator.BeginValidate(new ValidationParam("validate_recipient_full_name")
        {
            DoNotCloseValidationScreen = true
        });
    }

    protected override async Task<bool> ValidationCompleteInternal(ValidationEventArgs args)
    {
        // A confirmed full-name result is treated as complete here with no navigation, because
        // ValidationFinished already routed onward.
        if (args.ValidationParameters.RequestType == "validate_recipient_full_name" &&
            ClienveldeNix.GetValueFor<string>("recipient_full_name_comfirmed") == "1")
            return true;

        if (args.ValidationParameters.RequestType == "ValidateAccount" &&
            ClienveldeNix.GetValueFor<string>("recipient_full_name_comfirmed") == "1")
        {
            // For a confirmed account check, the next page comes from history, skipping this
            // page's area. Verification areas are removed only after that, so Back cannot return
            // into them.
            await PaymentMethodNavigationRouter.LoadNextPageAsync(
                Router.GetLastPageHistoryWithSkipAreas(PageArea));
            Router.RemovePageHistoryAreas(Areas.VerificationsAreas);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The sequence numbers are fixed literals, and the two input branches use separate ranges (18
    /// to 29 and 30 to 43) so the diffing never confuses one component with the other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderFooterButtons);
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderHeaderText);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "service-page-content-wrapper justify-content-center");
        builder.AddAttribute(8, CssScope);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "content-container");
        builder.AddAttribute(11, CssScope);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "input-label");
        builder.AddAttribute(14, CssScope);
        builder.OpenComponent<Translate>(15);
        builder.AddComponentParameter(16, "Uid", 3061);
        builder.AddComponentParameter(17, "DefaultValue", "Введіть імя отримувача повністю повністю:");
        builder.CloseComponent();
        builder.CloseElement();

        if (FullNameData.UseSingleFieldFullNameInput)
        {
            builder.OpenComponent<ExtTextBox>(18);
            builder.AddComponentParameter(19, "InputMediator", InputMediator);
            builder.AddComponentParameter(20, "ProcessMask", FullNameData.SingleFieldProcessMask);
            builder.AddComponentParameter(21, "CompleteMask", FullNameData.SingleFieldCompleteMask);
            // Caps the single-field entry at 150 characters.
            builder.AddComponentParameter(22, "MaxChars", (int?)150);
            builder.AddComponentParameter(23, "AutoShift", true);
            builder.AddComponentParameter(24, "HighlightHasError", true);
            builder.AddComponentParameter(25, "ContainerClass", "full-name-single-root");
            builder.AddComponentParameter(26, "CssClass", "full-name-single-input");
            // Together with IsCompleteChanged below, this gives a two-way binding: the child
            // reports completion and the page stores it in InputComplete.
            builder.AddComponentParameter(27, "IsComplete", InputComplete);
            builder.AddComponentParameter(28, "IsCompleteChanged",
                EventCallback.Factory.Create<bool>(this, (bool value) => { InputComplete = value; }));
            builder.AddComponentReferenceCapture(29, component => _singleInput = (ExtTextBox)component);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<TreepleGroupedInput>(30);
            builder.AddComponentParameter(31, "InputMediator", InputMediator);
            builder.AddComponentParameter(32, "CueTexts", new List<string>
            {
                LanguageContext.TranslateWithDefault(3004, "Прізвище"),
                LanguageContext.TranslateWithDefault(3005, "Ім'я"),
                LanguageContext.TranslateWithDefault(3006, "По батькові")
            });
            builder.AddComponentParameter(33, "CompleteMasks", new List<string>
            {
                FullNameData.LastNameCompleteMask,
                FullNameData.FirstNameCompleteMask,
                FullNameData.MiddleNameCompleteMask
            });
            builder.AddComponentParameter(34, "ProcessMasks", new List<string>
            {
                FullNameData.LastNameProcessMask,
                FullNameData.FirstNameProcessMask,
                FullNameData.MiddleNameProcessMask
            });
            // Minimum lengths per part, in order: two for the surname, two for the first name, one
            // for the patronymic.
            builder.AddComponentParameter(35, "MinimumSymbols", new List<int?> { 2, 2, 1 });
            builder.AddComponentParameter(36, "DigitCount", (int?)47);
            // Must stay equal to the fallback in _seprator, because OnNext splits and joins on
            // that value.
            builder.AddComponentParameter(37, "TextSeparator", ">");
            builder.AddComponentParameter(38, "AutoShift", true);
            builder.AddComponentParameter(39, "UseManualSelect", true);
            builder.AddComponentParameter(40, "ToggleInputOnSpace", FullNameData.ToggleFullNameInputOnSpace);
            builder.AddComponentParameter(41, "IsComplete", InputComplete);
            builder.AddComponentParameter(42, "IsCompleteChanged",
                EventCallback.Factory.Create<bool>(this, (bool value) => { InputComplete = value; }));
            builder.AddComponentReferenceCapture(43, component => _input = (TreepleGroupedInput)component);
            builder.CloseComponent();
        }

        // The on-screen keyboard shares the InputMediator with the active input, which is how key
        // presses reach it.
        builder.OpenComponent<TextKeyboard>(44);
        builder.AddComponentParameter(45, "InputMediator", InputMediator);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
        builder.CloseComponent();

        builder.OpenComponent<HomeButton>(2);
        builder.CloseComponent();

        builder.OpenComponent<NextButton>(3);
        builder.AddComponentParameter(4, "CssClass", "btn-next-big-size");
        // Read at render time, so the button follows InputComplete as it changes.
        builder.AddComponentParameter(5, "Disabled", IsNextButtonDisabled);
        builder.AddComponentParameter(6, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
        builder.CloseComponent();
    }

    /// <summary>
    /// The header text goes into the layout's header section with a translated caption and a
    /// fallback.
    /// </summary>
    private void RenderHeaderText(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Translate>(0);
        builder.AddComponentParameter(1, "Uid", 3062);
        builder.AddComponentParameter(2, "DefaultValue", "Введіть П.І.Б. отримувача");
        builder.CloseComponent();
    }
}
