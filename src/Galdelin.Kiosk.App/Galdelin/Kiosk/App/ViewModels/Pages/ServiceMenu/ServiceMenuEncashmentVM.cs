/*
 * Drives the cash-collection page of the service menu: it works out whether the cassette can be
 * collected or only its receipt reprinted, runs the collection, shows the receipt as HTML and
 * e-mails it. Button handlers push into subjects, and the pipelines built in the constructor turn
 * each push into one async call. Those calls always take the latest user data from the
 * service-menu context. RefreshState runs once on creation and again at the end of each click
 * with a known collector (collection, reprint or no cassette found), and it sets the mode text
 * and enables the buttons. PrintCheck records the cassette id that the e-mail path later reuses,
 * and it publishes the receipt to HtmlCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DotNetify;
using DotNetify.Routing;
using Galdelin.Kiosk.App.Infrastructure.Bases;
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums.Bills;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Users;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.ModelsExtentions;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.Certificates;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Exceptions;
using Unit = MediatR.Unit;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

[Timeoutable(300)]
public class ServiceMenuEncashmentVM : ReactiveVM
{
    private readonly IServiceMenuContext _serviceMenuContext;
    private readonly IEncashmentManager _encashmentManager;
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly IUpdatesApiClient _client;
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly IMediator _mediator;
    private readonly ILogger<ServiceMenuEncashmentVM> _logger;
    private readonly IEmailService _emailService;
    
    /// <summary>
    /// Fired once from OnCreatedAsync, and its pipeline pairs the signal with the current user id
    /// before running RefreshState.
    /// </summary>
    private readonly Subject<Unit> _refresh = new Subject<Unit>();
    /// <summary>
    /// Each click subject carries no data, because the pipeline reads user id, login, name and
    /// e-mail from the context at the moment of the click.
    /// </summary>
    private readonly Subject<Unit> _encashmentButtonClick = new Subject<Unit>();
    private readonly Subject<Unit> _partialEncashmentButtonClick = new Subject<Unit>();
    private readonly Subject<Unit> _sendEmailtEncashmentCheckButtonClick = new Subject<Unit>();
    /// <summary>
    /// Cassette whose receipt was last put into HtmlCheck; when it is set, the e-mail path uses it
    /// instead of asking the database for the last removed cassette.
    /// </summary>
    private long? _encashCassId;

    public ReactiveProperty<int> UserId { get; }
    public ReactiveProperty<string> UserName { get; }
    public ReactiveProperty<string> UserLogin { get; }
    /// <summary>
    /// Set together with IsError through ShowInfoMessage, so the text and its error flag always
    /// change as a pair.
    /// </summary>
    public ReactiveProperty<string> EncashmentDetails { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<string> EncashmentInfo { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<bool> IsError { get; } = new ReactiveProperty<bool>();

    public ReactiveProperty<bool> IsEncashmentButtonEnabled { get; } = new ReactiveProperty<bool>();
    public ReactiveProperty<string> EncashmentButtonText { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<string> PartialEncashmentButtonText { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<bool> IsPartialEncashmentButtonEnabled { get; } = new ReactiveProperty<bool>();
    public ReactiveProperty<string> UserEmail { get; }
    /// <summary>
    /// Set only through ShowEmailSendStatus, which keeps the message and the error flag in step, as
    /// ShowEncashmentStatus does for EncashmentStatus.
    /// </summary>
    public ReactiveProperty<string> EmailSendStatus { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<bool> EmailSendStatusIsError { get; } = new ReactiveProperty<bool>();
    public ReactiveProperty<bool> EmailAutoSend { get; }
    public ReactiveProperty<bool> IsPayoutValidator { get; } = new ReactiveProperty<bool>();
    /// <summary>
    /// Holds the receipt HTML that the page shows; "printing" a receipt here means publishing it to
    /// this property.
    /// </summary>
    public ReactiveProperty<string> HtmlCheck { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<string> EncashmentStatus { get; } = new ReactiveProperty<string>();
    public ReactiveProperty<bool> EncashmentStatusIsError { get; } = new ReactiveProperty<bool>();

    public ServiceMenuEncashmentVM(
        IServiceMenuContext serviceMenuContext,
        IEncashmentManager encashmentManager,
        ITerminalIdAccessor terminalIdAccessor,
        IUpdatesApiClient client,
        IPaymentsReceiver paymentsReceiver,
        IMediator mediator, 
        ILogger<ServiceMenuEncashmentVM> logger, 
        IEmailService emailService)
    {
        _serviceMenuContext = serviceMenuContext;
        _encashmentManager = encashmentManager;
        _terminalIdAccessor = terminalIdAccessor;
        _client = client;
        _paymentsReceiver = paymentsReceiver;
        _mediator = mediator;
        _logger = logger;
        _emailService = emailService;

        // These mirror the logged-in collector from the service-menu context, and the check,
        // e-mail body and e-mail settings are all built from them.
        UserId = serviceMenuContext.UserId.ToReactiveProperty();
        UserName = serviceMenuContext.UserName.ToReactiveProperty();
        UserLogin = serviceMenuContext.UserLogin.ToReactiveProperty();

        UserEmail = serviceMenuContext.UserEmail.ToReactiveProperty();
        EmailAutoSend = serviceMenuContext.NeedToSendEncashmentCheckToEmail.ToReactiveProperty();

        // A missing validator counts as a non-payout one; RefreshState reads the flag again
        // because the validator may appear or change later.
        IsPayoutValidator = (ReactiveProperty<bool>)(_paymentsReceiver.Validator?.IsPayout ?? false);

        // Each value of the auto-send toggle is saved for the current user, so the choice carries
        // over to later sessions.
        EmailAutoSend
            .TakeUntil(Destroyed)
            .SubscribeAsync(UpdateUserNeedToSendEncashmentCheckToEmail);

        // WithLatestFrom drops a refresh that fires before the context has produced a user id, so
        // RefreshState only ever runs with a real value.
        _refresh
            .TakeUntil(Destroyed)
            .WithLatestFrom(serviceMenuContext.UserId, (args, id) => id)
            .SubscribeAsync(RefreshState);

        // The click is ignored until all five context streams have emitted at least once, because
        // CombineLatest stays silent until then. Only Item1 to Item3 (id, login, name) are passed
        // on, and DoEncashment reads e-mail and auto-send from its own properties instead.
        _encashmentButtonClick
            .TakeUntil(Destroyed)
            .WithLatestFrom(serviceMenuContext.UserId.CombineLatest(serviceMenuContext.UserLogin,
                serviceMenuContext.UserName, serviceMenuContext.UserEmail, serviceMenuContext.NeedToSendEncashmentCheckToEmail),
                (args, info) => info)
            .SubscribeAsync(async (args, token) => await DoEncashment(args.Item1, args.Item2, args.Item3, token));

        // Routes to the same DoEncashment as the full collection, so a partial click runs through
        // identical logic.
        _partialEncashmentButtonClick
            .TakeUntil(Destroyed)
            .WithLatestFrom(serviceMenuContext.UserId.CombineLatest(serviceMenuContext.UserLogin,
                    serviceMenuContext.UserName, serviceMenuContext.UserEmail, serviceMenuContext.NeedToSendEncashmentCheckToEmail),
                (args, info) => info)
            .SubscribeAsync(async (args, token) => await DoEncashment(args.Item1, args.Item2, args.Item3, token));

        // Pairs the click with the current user id and the e-mail typed on the page; an empty
        // address is rejected inside SendEncashmentCheck.
        _sendEmailtEncashmentCheckButtonClick
            .TakeUntil(Destroyed)
            .WithLatestFrom(serviceMenuContext.UserId.CombineLatest(UserEmail),
                (args, info) => info)
            .SubscribeAsync(async (args, token) => await SendEncashmentCheck(args.Item1, args.Item2, token));


        // Re-evaluates the hardware warnings whenever the cassette-removed flag or the default
        // printer changes. DistinctUntilChanged compares the whole tuple, so a repeat of the same
        // pair is skipped.
        _paymentsReceiver
            .Observe(x => x.IsCassettedRemoved)
            .CombineLatest(_paymentsReceiver.Observe(x => x.DefaultPrinter))
            .TakeUntil(Destroyed)
            .DistinctUntilChanged()
            .SubscribeAsync(async (tuple, token) => await PrintEncashmentInfoAsync(tuple.Item1, tuple.Item2, token));
    }

    public override async Task OnCreatedAsync()
    {
        // Queues the first state check before base creation finishes, so the buttons and mode text
        // are set on first show.
        _refresh.OnNext(Unit.Value);
        await base.OnCreatedAsync();
    }

    public override void Dispose()
    {
        _encashmentButtonClick.OnCompleted();
        _encashmentButtonClick.Dispose();
        _refresh.OnCompleted();
        _refresh.Dispose();
        base.Dispose();
    }

    private async Task<Unit> RefreshState(int userId, CancellationToken token)
    {
        // A zero or negative id means no collector is known; the buttons keep their current state
        // and only the error text is shown.
        if (userId <= 0)
        {
            ShowInfoMessage("Помилка отримання ідентифікатора інкассатора", true);
            return Unit.Value;
        }

        // The flag is refreshed first because every rule below branches on it.
        IsPayoutValidator.OnNext((_paymentsReceiver.Validator?.IsPayout ?? false));

        var cassette = await GetCassette(userId, token);

        // True when the cassette found by GetCassette already has a close date, meaning it was
        // collected and only a receipt copy can be printed.
        var cassetteOpen = cassette?.CloseDate != null;
        var cassetteHasBills = cassette?.Bills?.Any() == true;

        // A full drop cassette is checked only on payout validators; on other validators it is
        // always false.
        var cassetteIsFull = IsPayoutValidator
            ? _paymentsReceiver.Validator?.CurrentState == ValidatorState.DropCassetteFull
            : false;

        // Example: payout validator, 5 bills, state DropCassetteFull gives false; the same
        // cassette on a non-payout validator gives true.
        var isCanExchangeBills = IsPayoutValidator
            ? cassetteHasBills && !cassetteIsFull
            : cassetteHasBills;

        // Partial collection needs a payout validator and at least one bill whose IsInPayout is
        // false or unset.
        var cassetteCanBeClosed = IsPayoutValidator
            ? cassette?.Bills?.Any(x => x.IsInPayout.GetValueOrDefault() == false) == true
            : false;

        // Example: non-payout validator, cassette without close date holding 3 bills gives
        // cassetteOpen false and isCanExchangeBills true, so valid is true with details "direct
        // collection", while partial stays disabled.
        var valid = cassetteOpen || isCanExchangeBills;

        var details = cassetteOpen
            ? "повторний друк чеку інкасації"
            : isCanExchangeBills
                ? "безпосередня інкасація"
                : "відсутні купюри в стекері";
        
        _logger.LogInformation($"Інкасація {(valid ? string.Empty : "не")} може бути проведена. Причина: {details}");

        if (valid)
        {
            ShowInfoMessage($"Поточний режим: {(cassetteOpen ? "повторний друк чеку" : "проведення інкасації")}");
        }
        else
        {
            ShowInfoMessage("Інкасація не може бути проведена. Купюри в стекері відсутні", true);
        }

        EncashmentButtonText.OnNext(cassetteOpen ? "Роздрукувати копію чеку" : "Провести інкасацію");
        PartialEncashmentButtonText.OnNext(cassetteOpen ? "Роздрукувати копію чеку" : "Провести часткову інкасацію");
        // These two calls re-enable the buttons that the click handlers switched off.
        IsEncashmentButtonEnabled.OnNext(valid);
        IsPartialEncashmentButtonEnabled.OnNext(cassetteCanBeClosed);

        // Shows the receipt of an already-collected cassette on its own, but only while no receipt
        // is shown, so refreshes do not reload it.
        if (cassetteOpen && cassette != null && string.IsNullOrEmpty(HtmlCheck))
        {
            PrintCheck(cassette.Id);
        }

        return Unit.Value;
    }

    public void OnEncashmentButtonClick()
    {
        // Both buttons are disabled at once so a second click cannot start another collection
        // while this one runs.
        IsEncashmentButtonEnabled.OnNext(false);
        IsPartialEncashmentButtonEnabled.OnNext(false);
        _encashmentButtonClick.OnNext(Unit.Value);
    }

    public void OnPartialEncashmentButtonClick()
    {
            IsEncashmentButtonEnabled.OnNext(false);
            IsPartialEncashmentButtonEnabled.OnNext(false);
            _partialEncashmentButtonClick.OnNext(Unit.Value);
    }

    public void OnSendEmailtEncashmentCheckButtonClick()
    {
        // Marks the cassette as removed, which feeds the stream that drives
        // PrintEncashmentInfoAsync and clears the stacker warning.
        _paymentsReceiver.IsCassettedRemoved = true;
        _sendEmailtEncashmentCheckButtonClick.OnNext(Unit.Value);
    }

    private async Task<Unit> DoEncashment(int userId, string userLogin, string userName, CancellationToken token)
    {
        if (userId == 0)
        {
            ShowEncashmentStatus("Помилка отримання ідентифікатора інкассатора", true);
            return Unit.Value;
        }

        // GetCassette may return an already-collected cassette from today, which sends control to
        // the reprint branch below.
        var currentCassette = await GetCassette(userId, token);

        if (currentCassette == null)
        {
            ShowEncashmentStatus("Касета для інкасації не знайдена", true);
            await RefreshState(userId, token);
            return Unit.Value;
        }

        var billsCount = currentCassette.Bills.Count;
        // A close date means the cassette was already collected.
        var isOpen = currentCassette.CloseDate.HasValue;

        // A real collection runs only for a cassette with bills that is not closed yet; every
        // other case falls through to reprinting.
        if (billsCount > 0 && !isOpen)
        {
            // The manager receives PrintCheck as its print action, so the receipt and
            // _encashCassId refer to the cassette read just above. Note that name and login are
            // passed in the opposite order to this method's parameters.
            var perform = await _encashmentManager.PerformEncashmentAsync(userId, userName, userLogin, printCheck: true,
                needViewCheck: true, updateService: false, printAction: () => PrintCheck(currentCassette.Id), token);

            if (perform.Result)
            {
                ShowEncashmentStatus("Інкасація успішно виконана");

                // Auto-send uses the page's e-mail and toggle values, not the tuple from the
                // click.
                if (EmailAutoSend && !string.IsNullOrEmpty(UserEmail))
                {
                    await SendEncashmentMailAsync(userId, UserEmail, token);
                }
            }
            else
            {
                ShowEncashmentStatus(perform.Comment, true);
            }

            // Refreshing afterwards switches the page into reprint mode and resets both buttons.
            await RefreshState(userId, token);

            return Unit.Value;
        }

        // Shows the copy on screen before the manager's own print of the receipt.
        PrintCheck(currentCassette.Id);

        var printed = _encashmentManager.PrintEncashmentCheck(userId, userName, userLogin, currentCassette.Id);

        if (printed)
        {
            ShowEncashmentStatus("Чек роздрукований");
        }
        else
        {
            ShowEncashmentStatus("Чек не роздрукований (див. логи для детальної інформації)", true);
        }

        await RefreshState(userId, token);

        return Unit.Value;
    }

    private async Task<Cassette> GetCassette(int userId, CancellationToken token)
    {
        // An opened cassette with bills always wins.
        var currentCassette = await _mediator.Send(new GetLastOpenedCassette(), token);

        if (currentCassette?.Bills.Any() == true)
        {
            return currentCassette;
        }

        var lastClosedCassette = await _mediator.Send(new GetLastClosedCassette(), token);

        // Otherwise the last closed cassette is used only if this user closed it today. Example:
        // cassette closed yesterday, or closed by another collector, returns the empty opened
        // cassette, which may be null.
        return lastClosedCassette?.CloseDate?.Date == DateTime.Now.Date &&
               lastClosedCassette.ClosedById == userId
            ? lastClosedCassette
            : currentCassette;
    }

    private async Task<Unit> UpdateUserNeedToSendEncashmentCheckToEmail(CancellationToken token)
    {
        // Saves the current toggle value for the current user id.
        await _mediator.Send(new UpdateUserNeedToSendEncashmentCheckToEmail(UserId, EmailAutoSend), token);
        return Unit.Value;
    }

    private Task<Unit> SendEncashmentCheck(int userId, string email, CancellationToken token = default)
    {
        // Handles only the manual button; auto-send checks for an empty address before calling
        // SendEncashmentMailAsync.
        if (string.IsNullOrEmpty(email))
        {
            ShowEmailSendStatus("Вкажiть пошту, куди вiдправити", true);
            return Task.FromResult(Unit.Value);
        }

        return SendEncashmentMailAsync(userId, email, token);
    }

    private async Task<Unit> SendEncashmentMailAsync(int userId, string email, CancellationToken token = default)
    {
        try
        {
            // Prefers the cassette whose receipt was shown last, and asks the database for the
            // last removed cassette only when none was.
            long? cassId = _encashCassId ?? await _mediator.Send(new GetLastRemovedCassetteId());

            // A missing or zero id is thrown and caught just below, so the message ends up in the
            // e-mail status rather than escaping.
            if (cassId == null || cassId == 0 )
                throw new ArgumentException("У БД не знайдено касету. Друк інкасаційного чека не може бути здійснено.");

            // A missing terminal id becomes 0, which only affects the subject line.
            return await SendCheckToEmail(email, cassId.Value, _terminalIdAccessor.TerminalId ?? 0);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            ShowEmailSendStatus(e.Message, true);
        }

        return Unit.Value;
    }

    private async Task<Unit> SendCheckToEmail(string address, long cassetteId, int terminalId)
    {
        try
        {
            ShowEmailSendStatus("Відправка чеку інкасації...");
            var subject = $"Чек інкасації {cassetteId} по терміналу {terminalId}";
            // The body is the same HTML that PrintCheck shows, built from the current user
            // properties.
            var body = _encashmentManager.GetEncashmentCheckForEmail(cassetteId, UserId, UserName, UserLogin);
            await _emailService.SendEmailAsync(address, subject, body);
            ShowEmailSendStatus("Чек інкасації успішно відправлений");
        }
        catch (StatusCodeException e)
        {
            _logger.LogError(e, e.Message);
            ShowEmailSendStatus(e.Message, true);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Помилка при відправці e-mail: {e.Message}");
            ShowEmailSendStatus($"Помилка відправки: {e.Message}", true);
        }

        return Unit.Value;
    }

    private Task<Unit> PrintEncashmentInfoAsync(bool isCassettedRemoved, IPrinter printer, CancellationToken token = default)
    {
        try
        {
            var sb = new StringBuilder();

            var validator = _paymentsReceiver.Validator;

            // Warnings build up line by line, and an empty result means no problems were found.
            if (printer?.IsOpen != true || printer.PrinterState != PrinterState.Ready)
            {
                sb.AppendLine($"Принтер не підключений або не на зв'язку. Чек інкасації може бути не роздрукований. ");
            }

            if (validator?.IsOpen != true)
            {
                sb.AppendLine($"Купюроприймач не підключений або не на зв'язку. Можуть бути помилки при проведенні інкасації. ");
            }

            // The stacker warning applies only to non-payout validators and clears once the
            // removed flag is true.
            if (validator?.IsPayout == false && !isCassettedRemoved)
            {
                sb.AppendLine($"Стекер купюроприймача не знятий! ");
            }

            // On payout validators a cassette out of position blocks a full collection.
            if (validator?.IsPayout == true && validator.CurrentState == ValidatorState.DropCassetteOutOfPosition)
            {
                sb.AppendLine($"Повна інкассація не може бути проведена через відсутність кассети.");
            }

            EncashmentInfo.OnNext(sb.ToString());
        }
        catch
        {
            // Any failure while reading the devices clears the warnings instead of letting the
            // stream fault.
            EncashmentInfo.OnNext(string.Empty);
        }

        return Task.FromResult(Unit.Value);
    }

    private void PrintCheck(long cassetteId)
    {
        // Recorded before the HTML is built, so later e-mails refer to this cassette even if
        // building the receipt throws.
        _encashCassId = cassetteId;

        // Builds the receipt HTML and waits for the publishing task through RunSync.
        PrintCheckAsync(_encashmentManager.GetEncashmentCheckForEmail(cassetteId, UserId, UserName, UserLogin))
            .RunSync();
    }

    private Task PrintCheckAsync(string htmlCheck)
    {
        HtmlCheck.OnNext(htmlCheck);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Any new message replaces the previous one, and omitting isError resets the error flag to
    /// false.
    /// </summary>
    private void ShowInfoMessage(string message, bool isError = false)
    {
        EncashmentDetails.OnNext(message);
        IsError.OnNext(isError);
    }
        
    private void ShowEmailSendStatus(string message, bool isError = false)
    {
        EmailSendStatus.OnNext(message);
        EmailSendStatusIsError.OnNext(isError);
    }

    private void ShowEncashmentStatus(string message, bool isError = false)
    {
        EncashmentStatus.OnNext(message);
        EncashmentStatusIsError.OnNext(isError);
    }
}
