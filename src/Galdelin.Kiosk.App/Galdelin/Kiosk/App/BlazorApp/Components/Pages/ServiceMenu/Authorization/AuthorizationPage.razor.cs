/*
 * Renders the service menu sign-in page and handles both ways of signing in. One way is a login
 * and password typed on the on-screen keyboard. The other is a service card read by the NFC
 * reader, followed by a PIN when the card service asks for one. A card read starts
 * HandleCardAsync, which checks the card and may ask the server once before retrying. A valid card
 * is kept in _pendingCard, so the Next button chooses between card login and password login. Every
 * login goes through LoginAsync, which turns failures into the message shown under the inputs. The
 * warning block is built once from server, payment, lock, disk and printer state.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Common.Interfaces.Health;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using System.Text;
using Interfaces;
using Interfaces.Authorizer;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Authorization
{
    [Layout(typeof(ServiceMenuLayout))]
    [Route("/ServiceMenu/Authorization")]
    public class AuthorizationPage : ServiceMenuBase
    {
        /// <summary>
        /// Bytes per megabyte, used to print disk sizes: 524288000 available bytes / Mb shows as
        /// 500 МБ, with integer division dropping any remainder.
        /// </summary>
        private const long Mb = 1024 * 1024;
        /// <summary>
        /// Attribute added to every element this page renders and to the eye-icon markup, so the
        /// page's scoped styles match hand-built elements too.
        /// </summary>
        private const string CssScope = "b-rn4ja7ik1p";

        /// <summary>
        /// Captured from the rendered password ExtTextBox so a recognised card can move input focus
        /// to the PIN field; it stays null until the first render.
        /// </summary>
        private ExtTextBox _passwordInput;
        /// <summary>
        /// Result of the last valid card check; while it is set, Next logs in with this card and
        /// treats Password as the PIN.
        /// </summary>
        private ServiceCardCheck _pendingCard;
        /// <summary>
        /// Set while a server lookup or key refresh is awaited, so another card read in that time
        /// gets a final hint instead of starting a second lookup.
        /// </summary>
        private bool _lookupInProgress;
        /// <summary>
        /// Taken from the card service for each valid card and passed on to the card login and its
        /// event details.
        /// </summary>
        private bool _requirePin = true;
        /// <summary>
        /// Cache for WarningText; after the first read the same text is returned for the life of
        /// the page.
        /// </summary>
        private string _warningText;

        [Inject] public IAuthorizer Authorizer { get; set; }
        [Inject] public IDiskSpaceWatcher DiskSpaceWatcher { get; set; }
        [Inject] public IDeviceSearchManager<INfcReader> CardReader { get; set; }
        [Inject] public ServiceCardLoginService CardService { get; set; }
        [Inject] public ServiceCardSyncService SyncService { get; set; }

        /// <summary>
        /// Joined warning text; each part goes on its own line, so empty server, payment or lock
        /// messages still leave blank lines.
        /// </summary>
        public string WarningText
        {
            get
            {
                if (_warningText != null)
                {
                    return _warningText;
                }

                var builder = new StringBuilder();

                string message = $"{RemoteController.ServerMessage}{PaymentsReceiver.PaymentReceiverError}";
                builder.AppendLine(message);
                builder.AppendLine(Authorizer.LockedMessage);

                // Disk warning appears only when the watcher flags an error or warning; the error
                // limit takes precedence and selects the "payments stopped" wording.
                if (DiskSpaceWatcher.HasError || DiskSpaceWatcher.HasWarning)
                {
                    long limit = DiskSpaceWatcher.HasError ? DiskSpaceWatcher.ErrorLimit : DiskSpaceWatcher.WarningLimit;
                    string label = DiskSpaceWatcher.HasError
                        ? "Недостатньо місця на диску, прийом платежів зупинено"
                        : "Мало місця на диску";
                    // Lists only disks below the chosen limit, each as name, free MB and total MB,
                    // joined with "; ".
                    var disks = DiskSpaceWatcher.Disks
                        .Where(d => d.AvailableFreeSpace < limit)
                        .Select(d => $"{d.Name} — доступно {d.AvailableFreeSpace / Mb} МБ з {d.TotalSize / Mb} МБ");
                    builder.AppendLine($"{label} (мінімум {limit / Mb} МБ): {string.Join("; ", disks)}");
                }

                // The printer warning is added when working without a printer is not allowed by
                // settings.
                if (!Settings.PrintersSettings.WorkWithoutPrinter)
                {
                    builder.AppendLine("Робота без принтера заборонена");
                }

                return _warningText = builder.ToString();
            }
        }

        public string ErrorMessage { get; set; }
        public string CardHint { get; set; } = string.Empty;
        /// <summary>
        /// Drives the password box's IsPassword flag; the eye button clears it only while pressed.
        /// </summary>
        private bool HidePassword = true;
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// Subscribes before AuthenticateNewTerminal, so any authorization change that call
        /// publishes reaches Authorized.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            Subscribe();
            ServiceMenuContext.AuthenticateNewTerminal();
        }

        private void Subscribe()
        {
            SubscribeTo(ServiceMenuContext.IsAuthorized, Authorized);
        }

        /// <summary>
        /// Called on each IsAuthorized change; it reads the IsAuthorized property rather than the
        /// argument, and opens the service menu main page when it is true.
        /// </summary>
        public void Authorized(bool isAuthorized)
        {
            if (IsAuthorized)
            {
                UIManager.LoadServiceMenuMainPage();
            }
        }

        /// <summary>
        /// Card reading starts only after the first render, once the input mediator is active; the
        /// unsubscribe is tied to the page's disposal token so the reader is closed when the page
        /// goes away.
        /// </summary>
        protected override async Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();
            await InputMediator.Input.SetIsActive(true);
            CardReaderSubscribe();
            PageDisposedToken.Register(CardReaderUnsubscribe);
        }

        /// <summary>
        /// If there is no reader or it fails to open, card login is silently unavailable and only
        /// login and password remain.
        /// </summary>
        private void CardReaderSubscribe()
        {
            if (CardReader == null || !CardReader.Open())
            {
                return;
            }

            // Removing before adding keeps a single handler even if this runs more than once on
            // the same device.
            CardReader.Device.CardInserted -= CardReaderOnCardInserted;
            CardReader.Device.CardInserted += CardReaderOnCardInserted;
        }

        /// <summary>
        /// Nothing is done when no device was ever obtained; otherwise the handler is detached
        /// before the reader is closed.
        /// </summary>
        private void CardReaderUnsubscribe()
        {
            if (CardReader?.Device == null)
            {
                return;
            }

            CardReader.Device.CardInserted -= CardReaderOnCardInserted;
            CardReader.Close();
        }

        /// <summary>
        /// Ignores failed or empty reads; a good read is handed to HandleCardAsync through
        /// InvokeOnUiAsync.
        /// </summary>
        private void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            if (e == null || e.Result != OperationResult.Ok || e.Value == null)
            {
                return;
            }

            var card = e.Value;
            InvokeOnUiAsync(async () => await HandleCardAsync(card));
        }

        /// <summary>
        /// Показывает пользователю состояние входа по карте.
        /// </summary>
        private void SetCardHint(string text)
        {
            CardHint = text;
            StateHasChangedSafe();
        }

        /// <summary>
        /// Dropping the pending card makes the next Next press use login and password again.
        /// </summary>
        private void ClearPendingCard()
        {
            _pendingCard = null;
        }

        /// <summary>
        /// Полная обработка карты. При неизвестной или отозванной карте, а также при отсутствии pepper
        /// подтягивает обновления с сервера и повторяет обработку один раз (<paramref name="lookedUp"/>).
        /// </summary>
        private async Task HandleCardAsync(CardData card, bool lookedUp = false)
        {
            try
            {
                // A locked login ignores card reads entirely, with no hint shown.
                if (Authorizer.IsLoginLocked())
                {
                    return;
                }

                var check = await CardService.CheckAsync(card, PageDisposedToken);
                switch (check.Result)
                {
                    case ServiceCardCheckResult.Valid:
                        _pendingCard = check;
                        // When no PIN is needed the card logs in at once; otherwise the password
                        // field is cleared and focused, and the user finishes with Next.
                        _requirePin = await CardService.RequirePinAsync(PageDisposedToken);
                        if (_requirePin)
                        {
                            Password = string.Empty;
                            SetCardHint("Картку розпізнано. Введіть пінкод і натисніть Далі");
                            if (_passwordInput != null)
                            {
                                await _passwordInput.ActivateInput(InputMediator);
                            }
                        }
                        else
                        {
                            SetCardHint("Картку розпізнано. Завантаження...");
                            await LoginWithCardAsync(check);
                        }
                        break;

                    // A disabled card shows nothing and leaves any earlier pending card and hint
                    // as they were.
                    case ServiceCardCheckResult.Disabled:
                        break;

                    case ServiceCardCheckResult.NotFound:
                    case ServiceCardCheckResult.Revoked:
                        // Карточка неизвестна или отозвана; переспросим сервер однажды —
                        // вдруг изменения еще не дошли до терминала.
                        ClearPendingCard();
                        // Retry happens only once: the recursive call passes lookedUp true. For
                        // example, a first NotFound with a hash triggers FindOnServerAsync and a
                        // second check; if that is still NotFound, the else branch shows the hint.
                        // Without a card hash no lookup is tried.
                        if (!lookedUp && !_lookupInProgress && check.CardHash != null)
                        {
                            _lookupInProgress = true;
                            SetCardHint("Пошук картки на сервері...");
                            await SyncService.FindOnServerAsync(check.CardHash, PageDisposedToken);
                            // The flag is reset before the recursive call, or the retry would see
                            // a lookup in progress and stop.
                            _lookupInProgress = false;
                            await HandleCardAsync(card, lookedUp: true);
                        }
                        else
                        {
                            SetCardHint(check.Result == ServiceCardCheckResult.Revoked
                                ? "Картку не підтверджено або відкликано"
                                : "Картку не знайдено. Увійдіть за логіном і паролем");
                        }
                        break;

                    case ServiceCardCheckResult.SyncFailed:
                        ClearPendingCard();
                        SetCardHint("Картку не підтверджено або відкликано");
                        break;

                    case ServiceCardCheckResult.Token:
                        ClearPendingCard();
                        SetCardHint("Токенізовані картки (гаманці) на цьому терміналі заборонені");
                        break;

                    case ServiceCardCheckResult.PepperUnavailable:
                        // В терминале нет pepper — подтянем его с сервера и повторим один раз.
                        ClearPendingCard();
                        // Same single-retry pattern as the lookup above, but it refreshes the key
                        // and needs no card hash.
                        if (!lookedUp && !_lookupInProgress)
                        {
                            _lookupInProgress = true;
                            SetCardHint("Отримання ключа з сервера...");
                            await SyncService.RefreshPepperAsync(PageDisposedToken);
                            _lookupInProgress = false;
                            await HandleCardAsync(card, lookedUp: true);
                        }
                        else
                        {
                            SetCardHint("Вхід по картці недоступний");
                        }
                        break;

                    default:
                        ClearPendingCard();
                        SetCardHint("Вхід по картці недоступний");
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                _lookupInProgress = false;
            }
            catch (Exception exception)
            {
                _lookupInProgress = false;
                Logger.LogError(exception, "Помилка обробки картки входу в сервісне меню");
                SetCardHint("Вхід по картці недоступний");
            }
        }

        /// <summary>
        /// The login label is a fingerprint of the card hash, not the raw card data. pin is null
        /// for the no-PIN path and holds the typed Password when called from OnNextAsync.
        /// </summary>
        private Task LoginWithCardAsync(ServiceCardCheck check, string pin = null)
        {
            return LoginAsync(() => ServiceMenuContext.LoginWithCardAsync(
                check.Card,
                $"Card: {ServiceCardCrypto.Fingerprint(check.CardHash)}",
                ServiceCardLoginService.BuildEventDetails(check, _requirePin),
                _requirePin,
                pin,
                PageDisposedToken));
        }

        /// <summary>
        /// Tapping the login field while a card is pending means the user wants password login, so
        /// the card, the typed PIN and the hint are dropped first.
        /// </summary>
        private async Task SelectLoginAsync(BaseInput args)
        {
            if (_pendingCard != null)
            {
                // Пользователь хочет войти под другим логином — сбросим карту.
                ClearPendingCard();
                Password = string.Empty;
                CardHint = string.Empty;
            }
            await args.ActivateInput(InputMediator);
        }

        private async Task SelectInputAsync(BaseInput args) => await args.ActivateInput(InputMediator);

        /// <summary>
        /// A pending card takes priority; the login and password fields are used only when no valid
        /// card is waiting.
        /// </summary>
        public async Task OnNextAsync()
        {
            if (_pendingCard != null)
            {
                await LoginWithCardAsync(_pendingCard, Password);
                return;
            }

            await LoginAsync(() => ServiceMenuContext.Login(UserLogin, Password, PageDisposedToken));
        }

        /// <summary>
        /// Shared error handling for both login paths. The exception message is shown with extra
        /// text depending on the lock state. If the login is now locked, the page also navigates
        /// back.
        /// </summary>
        private async Task LoginAsync(Func<Task> login)
        {
            try
            {
                // Clearing first lets the card hint show again, since the hint area shows
                // ErrorMessage whenever it is not empty.
                ErrorMessage = string.Empty;
                await login();
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                if (Authorizer.IsLoginLocked())
                {
                    ErrorMessage += "Вхід заблоковано.";
                    UIManager.NavigateBack();
                }
                else
                {
                    ErrorMessage += "\nВказані невірні дані. Після 3 невдалих спроб термінал буде заблоковано.";
                }
                StateHasChangedSafe();
            }
        }

        public async Task OnBackAsync()
        {
            ClearPendingCard();
            ServiceMenuContext.Clear();
            UIManager.NavigateBack();
        }

        private void ShowPassword() => HidePassword = false;
        private void HidePasswordAgain() => HidePassword = true;

        /// <summary>
        /// Builds the page by hand. Sequence numbers must stay fixed and increasing within each
        /// frame so Blazor can diff renders. Helpers use the number plus up to two more, which is
        /// why calls step by three.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Footer buttons are rendered into the layout's footer section rather than inside the
            // page markup.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServiceMenuLayout.FooterButtonsSection);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(3);
                footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBackAsync));
                footer.CloseComponent();
                footer.OpenComponent<NextButton>(5);
                footer.AddComponentParameter(6, "OnClickAction", EventCallback.Factory.Create(this, OnNextAsync));
                footer.CloseComponent();
            }));
            builder.CloseComponent();

            OpenScopedElement(builder, 10, "div", "page-container");

            OpenScopedElement(builder, 13, "div", "sm-auth-header-block");
            builder.OpenComponent<KioskInfo>(16);
            builder.CloseComponent();
            OpenScopedElement(builder, 17, "div", "header-left");
            OpenScopedElement(builder, 20, "div", "header-txt");
            AddTranslation(builder, 23, "Сервісне меню");
            builder.CloseElement();
            OpenScopedElement(builder, 26, "div", "server-message error");
            OpenScopedElement(builder, 29, "span", "translate-text");
            // Reading WarningText here fills its cache on the first render.
            builder.AddContent(32, WarningText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            OpenScopedElement(builder, 33, "div", "login");
            OpenScopedElement(builder, 36, "dl", "login-inputs");

            OpenScopedElement(builder, 39, "dt");
            AddTranslation(builder, 42, "Логін:");
            builder.CloseElement();
            OpenScopedElement(builder, 45, "dd");
            builder.OpenComponent<ExtTextBox>(48);
            builder.AddComponentParameter(49, "HighlightIsActive", true);
            builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<BaseInput>(this, SelectLoginAsync));
            builder.AddComponentParameter(51, "InputMediator", InputMediator);
            // Two-way binding: the box shows UserLogin and writes edits back through
            // ContentChanged.
            builder.AddComponentParameter(52, "Content", UserLogin);
            builder.AddComponentParameter(53, "ContentChanged", EventCallback.Factory.Create<string>(this, value => UserLogin = value));
            builder.CloseComponent();
            builder.CloseElement();

            OpenScopedElement(builder, 54, "dt");
            AddTranslation(builder, 57, "Пароль:");
            builder.CloseElement();
            OpenScopedElement(builder, 60, "dd");
            OpenScopedElement(builder, 63, "div", "stack-panel-horizontal password-line");
            builder.OpenComponent<ExtTextBox>(66);
            builder.AddComponentParameter(67, "HighlightIsActive", true);
            builder.AddComponentParameter(68, "IsPassword", HidePassword);
            builder.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<BaseInput>(this, SelectInputAsync));
            builder.AddComponentParameter(70, "Content", Password);
            builder.AddComponentParameter(71, "ContentChanged", EventCallback.Factory.Create<string>(this, value => Password = value));
            // Keeps the reference used by HandleCardAsync to focus the PIN field.
            builder.AddComponentReferenceCapture(72, component => _passwordInput = (ExtTextBox)component);
            builder.CloseComponent();
            // Press-and-hold button: OnPress reveals the password and OnRelease hides it again,
            // with a different eye icon while pressed.
            builder.OpenComponent<PressableButton>(73);
            builder.AddComponentParameter(74, "CssClass", "menu-button show-password-btn");
            builder.AddComponentParameter(75, "OnPress", EventCallback.Factory.Create(this, ShowPassword));
            builder.AddComponentParameter(76, "OnRelease", EventCallback.Factory.Create(this, HidePasswordAgain));
            builder.AddComponentParameter(77, "Content", (RenderFragment)(content =>
                content.AddMarkupContent(0, $"<div class=\"eye-password base-logo-image eye-show\" {CssScope}></div>")));
            builder.AddComponentParameter(78, "PressedContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, $"<div class=\"eye-password base-logo-image eye-hide\" {CssScope}></div>")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // One line serves both messages: a login error replaces the card hint and switches the
            // style from card-hint to error.
            bool hasError = !string.IsNullOrEmpty(ErrorMessage);
            OpenScopedElement(builder, 79, "span", "translate-text error-message " + (hasError ? "error" : "card-hint"));
            builder.AddContent(82, hasError ? ErrorMessage : CardHint);
            builder.CloseElement();

            builder.OpenComponent<TextKeyboard>(83);
            // The keyboard is fixed to en-US layout for login and password entry.
            builder.AddComponentParameter(84, "LockedLanguage", "en-US");
            builder.AddComponentParameter(85, "InputMediator", InputMediator);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence for the element, sequence + 1 for the class and sequence + 2 for the scope
        /// attribute, so each call takes three numbers even without a class.
        /// </summary>
        private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass = null)
        {
            builder.OpenElement(sequence, elementName);
            if (cssClass != null)
            {
                builder.AddAttribute(sequence + 1, "class", cssClass);
            }
            builder.AddAttribute(sequence + 2, CssScope);
        }

        /// <summary>
        /// Takes three sequence numbers. Uid -1 is passed with the text as DefaultValue.
        /// </summary>
        private static void AddTranslation(RenderTreeBuilder builder, int sequence, string defaultValue)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", -1);
            builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            builder.CloseComponent();
        }
    }
}
