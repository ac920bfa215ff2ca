/*
 * Drives the cassette collection tab of the service menu. On load it fills the email field and
 * calls RefreshState, which uses GetCassette to pick a cassette and then sets the mode text, the
 * button captions and the enabled flags. A button click disables both buttons and calls
 * DoEncashment. DoEncashment either has EncashmentManager close an open cassette that holds bills,
 * or reprints the check for the chosen cassette, and then refreshes. PrintCheck records the
 * cassette id in _encashCassId and puts the check HTML in HtmlCheck, and email sending later
 * reuses that id. Every status setter writes its text fields and then requests a rerender through
 * InvokeOnUiAsync.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Interfaces;
using Interfaces.CashValidator.Enums;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Exceptions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;
public partial class EncashmentContent : BaseMenuTab
{
    [Inject]
    public IEmailService EmailService { get; set; } = default!;
    [Inject]
    public IEncashmentManager EncashmentManager { get; set; } = default!;
    /// <summary>
    /// Set through SetEmailInputRef, whose cast throws for any value that is not an ExtTextBox.
    /// </summary>
    private ExtTextBox _emailInputRef;
    /// <summary>
    /// Id of the cassette whose check PrintCheck last rendered. SendEncashmentMailAsync prefers it
    /// over asking for the last removed cassette. It stays null until PrintCheck runs.
    /// </summary>
    private long? _encashCassId;

    /// <summary>
    /// False when PaymentsReceiver or Validator is null. It gates the partial collection
    /// instructions and the stacker checks in RefreshState.
    /// </summary>
    public bool IsPayoutValidator => PaymentsReceiver?.Validator?.IsPayout == true;

    public string EncashBtnText { get; set; } = "Провести інкасацію";
    public string PartialEncashBtnText { get; set; } = "Провести часткову інкасацію";
    /// <summary>
    /// Both buttons start disabled, and RefreshState enables them once the cassette state is known.
    /// </summary>
    public bool IsEncashBtnEnabled { get; set; } = false;
    public bool IsPartialEncashBtnEnabled { get; set; } = false;
    public string EncashmentDetails { get; set; }
    public bool IsEncashmentDetailsError { get; set; } = false;
    public string EncashStatusText { get; set; }
    public bool IsEncashErrorStatus { get; set; } = false;
    public string EmailSendStatusText { get; set; }
    public bool IsEmailSendErrorStatus { get; set; } = false;
    public string EmailText { get; set; }
    /// <summary>
    /// Check HTML filled by PrintCheckAsync. RefreshState uses an empty value to decide whether a
    /// closed cassette's check still needs rendering.
    /// </summary>
    public string HtmlCheck { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // The email field starts with the current user's address, and edits go through
        // SetEmailText.
        EmailText = UserEmail;
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // Runs after OnInitialized, so the first display already shows the mode and button state
        // for this user. PageDisposedToken cancels the queries when the page goes away.
        await RefreshState(UserId, PageDisposedToken);
    }

    private async Task OnEncashClickAsync()
    {
        try
        {
            // Both buttons are disabled before the work starts, so a second tap cannot start
            // another run. RefreshState sets them again after the run, also after a failed one.
            SetIsEncashBtnEnabled(false);
            SetIsPartialEncashBtnEnabled(false);
            await DoEncashment(UserId, UserLogin, UserName, PageDisposedToken);
        }
        catch (Exception ex)
        {
            // Exceptions are logged, the progress popup is closed, the error is shown in the status
            // line, and the state is refreshed.
            Logger.LogError(ex, ex.Message);
            UIManager.CloseDialogWindow();
            ShowEncashmentStatus(ex.Message, true);
            await RefreshState(UserId, PageDisposedToken);
        }
    }

    /// <summary>
    /// Passes the same arguments to DoEncashment as OnEncashClickAsync, so the cassette state
    /// decides which path runs, not the button pressed.
    /// </summary>
    private async Task OnPartialEncashClickAsync()
    {
        try
        {
            SetIsEncashBtnEnabled(false);
            SetIsPartialEncashBtnEnabled(false);
            await DoEncashment(UserId, UserLogin, UserName, PageDisposedToken);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
            UIManager.CloseDialogWindow();
            ShowEncashmentStatus(ex.Message, true);
            await RefreshState(UserId, PageDisposedToken);
        }
    }

    /// <summary>
    /// Chooses between closing and reprinting from the cassette state. For example, an open
    /// cassette with 3 bills is closed through EncashmentManager, while a cassette with a CloseDate
    /// only has its check printed again.
    /// </summary>
    private async Task DoEncashment(int userId, string userLogin, string userName, CancellationToken token)
    {
        // A zero id means no collector is known, so an error status is shown and no cassette query
        // is made.
        if (userId == 0)
        {
            ShowEncashmentStatus("Помилка отримання ідентифікатора інкассатора", true);
            return;
        }

        var currentCassette = await GetCassette(userId, token);
        if (currentCassette == null)
        {
            ShowEncashmentStatus("Касета для інкасації не знайдена", true);
            return;
        }

        // An open cassette with no bills also falls through to the reprint branch below, just like
        // a closed one.
        var isAnyBills = currentCassette.Bills.Count > 0;
        var isCloseCassette = currentCassette.CloseDate.HasValue;

        if (isAnyBills && !isCloseCassette)
        {
            // The progress popup is shown before the await, so the collector sees it while the
            // manager closes the cassette.
            UIManager.ShowCloseCasseteInProgressPopup(180);

            var encashResult =
                await EncashmentManager.PerformEncashmentAsync(userId, userName, userLogin, true, true, false, () => PrintCheck(currentCassette.Id), token);

            if (encashResult.Result)
            {
                ShowEncashmentStatus("Інкасація успішно виконана");
                UIManager.ShowSuccessfulEncashmentPopUp(30);
                // Sends automatically only when the setting is on and the user has an address;
                // otherwise the collector can send it from the email box.
                if (NeedToSendEncashmentCheckToEmail && !string.IsNullOrEmpty(UserEmail))
                {
                    await SendEncashmentMailAsync(userId, UserEmail, token);
                }

            }
            else
            {
                ShowEncashmentStatus(encashResult.Comment, true);
                // A lost connection gets its own popup with the translated hint, and any other
                // failure shows the manager's comment.
                if (encashResult.HasNoConnection)
                {
                    string hasNoConnectionMessage =
                        LanguageContext.TranslateWithDefault(2992, "Інкасація неможлива.\nНемає з'єднання з сервером.");
                    Logger.LogInformation($"Відображення вікна про відсутність зв'язку. ({hasNoConnectionMessage})");

                    string hasNoConnectionMessageDesc =
                        LanguageContext.TranslateWithDefault(3026, "Перевірте налаштування з'єднання та спробуйте ще.");
                    UIManager.ShowCloseCassetteNetworkErrorPopUp(hasNoConnectionMessageDesc, 30);
                }
                else
                {
                    UIManager.ShowCloseCassetteErrorPopUp(encashResult.Comment, string.Empty, 30);   
                }
            }
            // Refreshes after both success and failure, so the buttons and the mode text match the
            // new cassette state.
            await RefreshState(userId, token);
        }
        else
        {
            // The check is shown on screen first, and then the manager is asked to print it. The
            // status reflects only the print result.
            PrintCheck(currentCassette.Id);
            var result = EncashmentManager.PrintEncashmentCheck(userId, userName, userLogin, currentCassette.Id);
            if (result)
            {
                ShowEncashmentStatus("Чек роздрукований");
                
            }
            else
            {
                ShowEncashmentStatus("Чек не роздрукований (див. логи для детальної інформації)", true);
            }

            await RefreshState(userId, token);
        }
    }

    /// <summary>
    /// Returns the last opened cassette if it holds bills. Otherwise it returns the last closed
    /// cassette if this user closed it today, and otherwise the opened cassette, which may be empty
    /// or null. Example: an empty open cassette and one closed yesterday give the empty open
    /// cassette, which RefreshState treats as having no bills.
    /// </summary>
    private async Task<Cassette?> GetCassette(int userId, CancellationToken token)
    {
        var openedCass = await Mediator.Send(new GetLastOpenedCassette(), token);
        // When openedCass is null, the comparison of null with 0 is false, so the method moves on
        // to the closed cassette.
        if (openedCass?.Bills.Count > 0)
        {
            return openedCass;
        }

        var closedCass = await Mediator.Send(new GetLastClosedCassette(), token);
        var closedDate =  closedCass?.CloseDate?.Date;
        // Compares only the date part against the local clock. A cassette closed by another
        // collector, or on an earlier day, is not reused.
        if (closedDate == DateTime.Now.Date && closedCass?.ClosedById == userId)
        {
            return closedCass;
        }

        return openedCass;
    }

    private async Task OnSendReceiptToEmailClickAsync()
    {
        try
        {
            await SendEncashmentCheck(UserId, EmailText, PageDisposedToken);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
        }
    }

    /// <summary>
    /// Used for manual sending. An empty field shows a prompt and nothing is sent.
    /// </summary>
    private Task SendEncashmentCheck(int userId, string email, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(email))
        {
            ShowEmailSendStatus("Вкажiть пошту, куди вiдправити", true);
            return Task.CompletedTask;
        }

        return SendEncashmentMailAsync(userId, email, token);
    }

    private async Task SendEncashmentMailAsync(int userId, string email, CancellationToken token = default)
    {
        try
        {
            // Uses the id recorded by PrintCheck, or else asks the mediator for the last removed
            // cassette id. The token is not passed to that query.
            var cassetteId = _encashCassId ?? await Mediator.Send(new GetLastRemovedCassetteId());

            // Null or zero is turned into an exception, so its message reaches the email status
            // through the catch below.
            if (cassetteId == null || cassetteId == 0)
                throw new ArgumentException("У БД не знайдено касету. Друк інкасаційного чека не може бути здійснено.");

            // A missing terminal id becomes 0 through GetValueOrDefault.
            await SendCheckToEmail(email, cassetteId.Value, TerminalIdAccessor.TerminalId.GetValueOrDefault());
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
            ShowEmailSendStatus(ex.Message, true);
        }
    }

    /// <summary>
    /// Handles its own errors, so the caller's catch only sees failures that happen before this
    /// call.
    /// </summary>
    private async Task SendCheckToEmail(string address, long cassetteId, int terminalId)
    {
        try
        {
            ShowEmailSendStatus("Відправка чеку інкасації...");

            var subject = $"Чек інкасації {cassetteId} по терміналу {terminalId}";
            // Uses the same HTML builder as the on-screen check, so the email body matches what is
            // displayed.
            var checkMessage = EncashmentManager.GetEncashmentCheckForEmail(cassetteId, UserId, UserName, UserLogin);

            await EmailService.SendEmailAsync(address, subject, checkMessage);

            ShowEmailSendStatus("Чек інкасації успішно відправлений");
        }
        catch (StatusCodeException scEx)
        {
            // Status code exceptions show their own message unchanged, while other errors get the
            // sending error prefix.
            Logger.LogError(scEx, scEx.Message);
            ShowEmailSendStatus(scEx.Message, true);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Помилка при відправці e-mail: " + ex.Message);
            ShowEmailSendStatus("Помилка відправки: " + ex.Message, true);
        }
    }

    private void PrintCheck(long cassetteId)
    {
        _encashCassId = cassetteId;
        // PrintCheck stays synchronous, so it can be passed as a parameterless callback to
        // PerformEncashmentAsync. The async render step is wrapped with RunSync.
        PrintCheckAsync(EncashmentManager.GetEncashmentCheckForEmail(cassetteId, UserId, UserName, UserLogin)).RunSync();
    }

    private async Task PrintCheckAsync(string htmlCheck)
    {
        HtmlCheck = htmlCheck;

        // Rerenders through InvokeOnUiAsync instead of calling StateHasChanged directly, since
        // this also runs from the manager's callback.
        await InvokeOnUiAsync(StateHasChangedSafe);
    }

    public void ShowEncashmentStatus(string message, bool isError = false)
    {
        EncashStatusText = message;
        IsEncashErrorStatus = isError;
        
        // The rerender request is not awaited, so callers continue at once and the text appears on
        // the next render.
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    private void ShowEmailSendStatus(string message, bool isError = false)
    {
        EmailSendStatusText = message;
        IsEmailSendErrorStatus = isError;
        
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    private void ShowInfoMessage(string message, bool isError = false)
    {
        EncashmentDetails = message;
        IsEncashmentDetailsError = isError;

        InvokeOnUiAsync(StateHasChangedSafe);
    }

    /// <summary>
    /// Derives the mode, the captions and the enabled flags from the cassette and the validator.
    /// Every failure is logged and leaves the earlier state in place.
    /// </summary>
    private async Task RefreshState(int userId, CancellationToken token)
    {
        try
        {
            // A non-positive id stops the refresh here, so buttons and captions keep their
            // previous values.
            if (userId <= 0)
            {
                ShowInfoMessage("Помилка отримання ідентифікатора інкассатора", true);
                return;
            }

            var cassette = await GetCassette(userId, token);
            var isAnyBills = cassette?.Bills?.Any() == true;

            // For a payout validator, the EscrowPositionNotAcquired state counts as the stacker
            // being removed.
            var isStackerRemoved = IsPayoutValidator && PaymentsReceiver.Validator?.CurrentState == ValidatorState.EscrowPositionNotAcquired;
            // Example: a payout validator with 5 bills and the stacker removed gives false. A
            // non-payout validator gives true whenever any bill exists.
            var isStackerPresent = IsPayoutValidator ? isAnyBills && !isStackerRemoved : isAnyBills;

            // True only for a payout validator with at least one bill whose IsInPayout is false or
            // null. This is the only thing that enables the partial button.
            var hasNotInPayoutBills = IsPayoutValidator && cassette?.Bills?.Any(x => x.IsInPayout != true) == true;

            // The main button is enabled either to collect, when the stacker is present, or to
            // reprint, when the cassette is closed.
            var isEncashmentLockEnabled = isStackerPresent || cassette?.CloseDate != null;
            // A closed cassette takes priority over stacker presence when choosing the logged
            // reason.
            var reason = cassette?.CloseDate != null ? "повторний друк чеку інкасації" : isStackerPresent ? "безпосередня інкасація" : "відсутні купюри в стекері";
            Logger.LogInformation($"Інкасація {(isEncashmentLockEnabled ? "" : "не")} може бути проведена. Причина: {reason}");

            if (isEncashmentLockEnabled)
            {
                string str = cassette?.CloseDate != null
                    ? "повторний друк чеку"
                    : "проведення інкасації";
                ShowInfoMessage($"Поточний режим: {str}");
            }
            else
            {
                ShowInfoMessage("Інкасація не може бути проведена. Купюри в стекері відсутні", true);
            }

            // A closed cassette turns both captions into the reprint text.
            EncashBtnText = cassette?.CloseDate != null ? "Роздрукувати копію чеку" : "Провести інкасацію";
            PartialEncashBtnText = cassette?.CloseDate != null ? "Роздрукувати копію чеку" : "Провести часткову інкасацію";
            IsEncashBtnEnabled = isEncashmentLockEnabled;
            IsPartialEncashBtnEnabled = hasNotInPayoutBills;

            // Renders a closed cassette's check only while HtmlCheck is empty, so later refreshes
            // keep the check already shown.
            if (cassette?.CloseDate != null && string.IsNullOrEmpty(HtmlCheck))
            {
                PrintCheck(cassette.Id);
            }

            await InvokeOnUiAsync(StateHasChangedSafe);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
        }
    }

    private void SetIsEncashBtnEnabled(bool value)
    {
        IsEncashBtnEnabled = value;
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    private void SetIsPartialEncashBtnEnabled(bool value)
    {
        IsPartialEncashBtnEnabled = value;
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    private void SetEmailText(string value)
    {
        EmailText = value;
    }

    private void SetEmailInputRef(object value)
    {
        _emailInputRef = (ExtTextBox)value;
    }

    /// <summary>
    /// Builds, in order: the short kiosk info, the information group showing EncashmentDetails, the
    /// collection group with instructions, two buttons and a status line, and the email group.
    /// Sequence numbers must stay constant and unique per builder when markup is changed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content-host");
        builder.AddAttribute(2, "b-23sj0jcjop");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "info-block");
        builder.AddAttribute(5, "b-23sj0jcjop");
        builder.OpenComponent<KioskInfo>(6);
        builder.AddComponentParameter(7, "IsShortInfo", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n    ");

        builder.OpenComponent<GroupBox>(9);
        builder.AddComponentParameter(10, "Header", "Інформація");
        builder.AddComponentParameter(11, "ContentCss", "encash-info");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(infoBuilder =>
        {
            infoBuilder.OpenElement(13, "h3");
            infoBuilder.AddAttribute(14, "class", "truncate-2-lines");
            infoBuilder.AddAttribute(15, "b-23sj0jcjop");
            infoBuilder.AddContent(16, EncashmentDetails);
            infoBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n    ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "encash-boxes");
        builder.AddAttribute(20, "b-23sj0jcjop");

        builder.OpenComponent<GroupBox>(21);
        builder.AddComponentParameter(22, "Header", "Iнкасація");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(encashBuilder =>
        {
            encashBuilder.OpenElement(24, "div");
            encashBuilder.AddAttribute(25, "class", "encash-wrapper");
            encashBuilder.AddAttribute(26, "b-23sj0jcjop");

            encashBuilder.OpenElement(27, "p");
            encashBuilder.AddAttribute(28, "class", "info");
            encashBuilder.AddAttribute(29, "b-23sj0jcjop");
            encashBuilder.AddMarkupContent(30, "<strong b-23sj0jcjop>Повна інкасація:</strong> <br b-23sj0jcjop>\n                    1) Натиcніть кнопку \"Провести інкасацію\" <br b-23sj0jcjop>\n                    2) Дочекайтеся повідомлення про необхідність зняти стекер. Зніміть стекер. <br b-23sj0jcjop>\n                    3) Якщо необхідно відіслати чек інкасації на e-mail, введіть e-mail адресу в поле праворуч та натисніть кнопку \"Відіслати чек на e-mail\". <br b-23sj0jcjop>");
            // Partial collection instructions appear only for a payout validator. The partial
            // button is always rendered but is enabled only through IsPartialEncashBtnEnabled.
            if (IsPayoutValidator)
            {
                encashBuilder.AddMarkupContent(31, "<br b-23sj0jcjop>\n                        ");
                encashBuilder.AddMarkupContent(32, "<strong b-23sj0jcjop>Часткова інкасація:</strong> <br b-23sj0jcjop>\n                        ");
                encashBuilder.AddMarkupContent(33, "<span b-23sj0jcjop>1) Зніміть стекер. Якщо стекер відсутній — перейдіть до кроку 2.</span><br b-23sj0jcjop>\n                        ");
                encashBuilder.AddMarkupContent(34, "<span b-23sj0jcjop>2) Натисніть кнопку \"Провести часткову інкасацію\".</span><br b-23sj0jcjop>\n                        ");
                encashBuilder.AddMarkupContent(35, "<span b-23sj0jcjop>3) Якщо необхідно відіслати чек інкасації на e - mail, введіть e - mail адресу в поле праворуч і натисніть кнопку \"Відіслати чек на e-mail\".</span><br b-23sj0jcjop>");
            }
            encashBuilder.CloseElement();
            encashBuilder.AddMarkupContent(36, "\n                ");

            encashBuilder.OpenElement(37, "div");
            encashBuilder.AddAttribute(38, "class", "encash-btns");
            encashBuilder.AddAttribute(39, "b-23sj0jcjop");
            encashBuilder.OpenComponent<Button>(40);
            encashBuilder.AddComponentParameter(41, "Text", EncashBtnText);
            // Disabled is the negation of the enabled flag, so RefreshState and the Set methods
            // control it.
            encashBuilder.AddComponentParameter(42, "Disabled", !IsEncashBtnEnabled);
            encashBuilder.AddComponentParameter(43, "CssClass", "command-btn");
            encashBuilder.AddComponentParameter(44, "OnClickAction", EventCallback.Factory.Create(this, OnEncashClickAsync));
            encashBuilder.CloseComponent();
            encashBuilder.AddMarkupContent(45, "\n                    ");
            encashBuilder.OpenComponent<Button>(46);
            encashBuilder.AddComponentParameter(47, "Text", PartialEncashBtnText);
            encashBuilder.AddComponentParameter(48, "Disabled", !IsPartialEncashBtnEnabled);
            encashBuilder.AddComponentParameter(49, "CssClass", "command-btn");
            encashBuilder.AddComponentParameter(50, "OnClickAction", EventCallback.Factory.Create(this, OnPartialEncashClickAsync));
            encashBuilder.CloseComponent();
            encashBuilder.CloseElement();
            encashBuilder.AddMarkupContent(51, "\n                ");

            encashBuilder.OpenElement(52, "h4");
            // The error class is added only while IsEncashErrorStatus is true, which sets the
            // status line apart from success messages.
            encashBuilder.AddAttribute(53, "class", CssHelper.Combine("encash-status", new[] { CssHelper.IfTrue(IsEncashErrorStatus, "error", null) }));
            encashBuilder.AddAttribute(54, "b-23sj0jcjop");
            encashBuilder.AddContent(55, EncashStatusText);
            encashBuilder.CloseElement();

            encashBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(56, "\n        ");

        builder.OpenComponent<GroupBox>(57);
        builder.AddComponentParameter(58, "Header", "Чек на пошту");
        // The email group's content comes from BuildEmailReceiptContent through a RenderFragment
        // delegate.
        builder.AddAttribute(59, "ChildContent", new RenderFragment(BuildEmailReceiptContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
