/*
 * Opens services on the kiosk in answer to MediatR requests and decides which page the customer
 * sees next. LoadService either switches the display to a button or adds a payment, applies preset
 * variables, records statistics, shows the payment-method page or the service page, and tags the
 * payment's source. LoadServicePage routes to the current payment's entry page as a popup or a
 * normal page, LoadServiceByPayment repeats an earlier payment, and
 * LoadPaymentMethodSelectionIfNeeded asks for a method only when none can be chosen automatically.
 * All of them work on the client payments context's current item.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Consts;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Processing;
using Interfaces.UI;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Interfaces.Statistic;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Statistic;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.MediatR.Handlers;

public class LoadServiceHandler :
    IRequestHandler<LoadService>,
    IRequestHandler<LoadServicePage>,
    IRequestHandler<LoadServiceByPayment>,
    IRequestHandler<LoadPaymentMethodSelectionIfNeeded, bool>
{
    private readonly ILogger<LoadServiceHandler> _logger;
    private readonly IRouterContext _router;
    private readonly IAppUIManager _uIManager;
    private readonly IClienveldeNixsContext _clienveldeNixsContext;
    private readonly IClientServicesContext _clientServicesContext;
    private readonly IMultiplyClientServicesContext _multiplyClientServicesContext;
    private readonly IClienveldeNixFactory _clienveldeNixFactory;
    private readonly IPaymentMethodSelector _paymentMethodSelector;
    private readonly IStatisticAccounter _statisticAccounter;
    
    /// <summary>
    /// Read on every access, so after AddAsync succeeds it refers to the newly added payment, and
    /// inside statistic callbacks it refers to whatever payment is current when the callback runs.
    /// </summary>
    protected IClienveldeNix ClienveldeNix => _clienveldeNixsContext.CurrentItem;

    /// <summary>
    /// Prefers the type given in the request. Otherwise it reads the ServiceSourceStatistic
    /// variable and converts it with Convert.ToInt32, so an AddServiceNew value stored by an
    /// earlier request comes back as the same enum. A missing variable gives null; a value that
    /// cannot be converted is logged as a warning and also gives null.
    /// </summary>
    private ServiceStatisticType? GetServiceSource(LoadService request)
    {
        if (request.ServiceStatisticType != null)
        {
            return request.ServiceStatisticType;
        }

        try
        {
            if (_statisticAccounter.Variables?.TryGetValue(
                "ServiceSourceStatistic", out var value) == true &&
                value != null)
            {
                return (ServiceStatisticType?)Convert.ToInt32(value);
            }
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Не вдалося визначити джерело відкриття сервісу.");
        }

        return null;
    }

    public LoadServiceHandler(
        IRouterContext router,
        IClienveldeNixsContext clienveldeNixsContext,
        IClientServicesContext clientServicesContext,
        IMultiplyClientServicesContext multiplyClientServicesContext,
        ILogger<LoadServiceHandler> logger,
        IAppUIManager uIManager,
        IClienveldeNixFactory clienveldeNixFactory,
        IPaymentMethodSelector paymentMethodSelector,
        IStatisticAccounter statisticAccounter)
    {
        _router = router;
        _clienveldeNixsContext = clienveldeNixsContext;
        _clientServicesContext = clientServicesContext;
        _multiplyClientServicesContext = multiplyClientServicesContext;
        _logger = logger;
        _uIManager = uIManager;
        _clienveldeNixFactory = clienveldeNixFactory;
        _paymentMethodSelector = paymentMethodSelector;
        _statisticAccounter = statisticAccounter;
    }

    public async Task<Unit> Handle(LoadService request, CancellationToken cancellationToken)
    {
        try
        {
            // Cart requests use the multiple-services context and all others the main one; this
            // decides which display context takes the button id and is read for source flags.
            var context = request.IsCart ? _multiplyClientServicesContext : _clientServicesContext;

            // A button is not a payment: it only changes the displayed button and remembers its id
            // for statistics, and none of the payment steps run.
            if (request.IsButton)
            {
                _logger.LogInformation(
                    $"Відкриваємо кнопку. ButtonId: {request.Id}. Name: '{request.Name}'. Source: {GetServiceSource(request)?.ToString() ?? "Unknown"}. Context: {(request.IsCart ? "Cart" : "Main")}");
                context.DisplayContext.ChangeButtonId(request.Id);
                _statisticAccounter.AddVariable("ServiceSourceStatisticButtonId", request.Id);
            }
            else if (await _clienveldeNixsContext.AddAsync(request.Id, cancellationToken, GetServiceSource(request), request.IsCart))
            {
                // Reached only when AddAsync added the payment; otherwise the handler ends without
                // changing pages. The new flag is copied here so the source tagging below can read
                // it.
                ClienveldeNix.Service.IsNew = request.IsNew;
                _statisticAccounter.Add(StatisticTypes.ServiceOpen, request.Id, decimal.Zero);
                
                // Preset variables are written into the new payment before any page is shown.
                if (request.Variables != null)
                {
                    foreach(var variable in request.Variables)
                    {
                        ClienveldeNix.Variables.Update(variable.Name, variable.Value, variable.VarType);
                    }
                }
                
                // An explicit source type gets its own statistic record, and the callback stores
                // the returned id on the payment that is current when it fires.
                if (request.ServiceStatisticType != null)
                {
                    _statisticAccounter
                        .AddServiceStatistic(
                            request.ServiceStatisticType.Value,
                            request.Id,
                            addedStatistic: async statisticId =>
                            {
                                ClienveldeNix.SeviceStatisticId = statisticId;
                            },
                            isMultiContext: request.IsCart);
                }
                
                // The selector is asked only when no method is chosen and the entry page needs
                // one. If it cannot pick a single available method, the method page is shown and
                // the handler returns early, skipping the later statistic record and the
                // payment-source tagging.
                if (_clienveldeNixsContext.PaymentMethod == PaymentMethod.NotSelected.GetId() 
                     && !Pages.PagesWithouveldeNixMethod.Contains(_clienveldeNixsContext.CurrentItem.EntryPage)
                     && !(await _paymentMethodSelector.TrySelectSingleAvailablePaymentMethod()))
                {
                    _uIManager.LoadChoosePaymentMethodPage(
                        request.PushCurrentToHistory ?? true
                        ); 
                    return Unit.Value;
                }
                else
                {
                    // PushCurrentToHistory defaults to true for the main context and false for the
                    // cart, so opening a service from the cart adds no history entry unless the
                    // request asks for one.
                    await Handle(new LoadServicePage(
                        _clienveldeNixsContext.CurrentItem,
                        request.ReloadPage,
                        request.PushCurrentToHistory ?? !request.IsCart)
                        {
                            NeedCloseDialogWindow = request.NeedCloseDialogWindow
                        },
                        cancellationToken);

                    // This record is also stored on the current item, so its id can overwrite the
                    // one set by the source-type record above.
                    _statisticAccounter
                        .AddServiceStatistic(request.Id, request.IsCart,
                            addedStatistic: async statisticId =>
                            {
                                _clienveldeNixsContext.CurrentItem.SeviceStatisticId = statisticId;
                            });
                }

                // Search payments get only the Search source, while others start from QuickPay and
                // gain flags. For example, a new service opened from a button in group 5, not from
                // the cart, ends as QuickPay | SourceNew | SourceGroup | SourceButton.
                if (request.IsSearch)
                {
                    ClienveldeNix.PaymentSource = PaymentSource.Search;
                }
                else
                {
                    ClienveldeNix.PaymentSource = PaymentSource.QuickPay;
                    
                    if (ClienveldeNix.Service.IsNew)
                    {
                        // Stores AddServiceNew as the source variable, which GetServiceSource
                        // returns for later requests that carry no explicit type.
                        _statisticAccounter.AddVariable("ServiceSourceStatistic", ServiceStatisticType.AddServiceNew);
                        ClienveldeNix.PaymentSource |= PaymentSource.SourceNew;
                    }

                    // A GroupId of null or -1 counts as no group, and the payment is then tagged
                    // as opened from the popular list.
                    if (context.DisplayContext.GroupId != null && context.DisplayContext.GroupId != -1)
                    {
                        ClienveldeNix.PaymentSource |= PaymentSource.SourceGroup;
                    }
                    else
                    {
                        ClienveldeNix.PaymentSource |= PaymentSource.SourcePopular;
                    }

                    if (context.DisplayContext.ButtonId != null)
                    {
                        ClienveldeNix.PaymentSource |= PaymentSource.SourceButton;
                    }
                }

                if (request.IsCart)
                {
                    ClienveldeNix.PaymentSource |= PaymentSource.SourceFromCart;
                }
            }
        }
        catch (Exception e)
        {
            // Any failure, including one during the page load, is logged and swallowed; the sender
            // always gets Unit.
            _logger.Error(e);
        }

        return Unit.Value;
    }

    /// <summary>
    /// Uses the request's payment, or the current item when the request carries none; with neither,
    /// nothing is loaded.
    /// </summary>
    public async Task<Unit> Handle(LoadServicePage request, CancellationToken cancellationToken)
    {
        var clienveldeNix = request?.ClienveldeNix ?? _clienveldeNixsContext.CurrentItem;

        if (clienveldeNix is not null)
        {
            var activePageName = clienveldeNix.EntryPage;
            
            // Якщо popup-сторінка, викликаємо дзвінок на клієнт, щоб відкрити вкладку в диалоговому вікні
            if (Pages.IsPopupPage(activePageName))
            {
                try
                {
                    _uIManager.LoadPopupPage(activePageName);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                // Popup pages return here, so ReloadPage, PushCurrentToHistory and
                // NeedCloseDialogWindow apply only to normal pages.
                return Unit.Value;
            }

            // Якщо сторінка не popup, редіректимо на сторінку відповідно до роутингу
            _uIManager.LoadPage(
                activePageName,
                request.ReloadPage,
                request.PushCurrentToHistory,
                needCloseDialogWindow: request.NeedCloseDialogWindow
            );
        }

        return Unit.Value;
    }

    /// <summary>
    /// Uses the request's client payment, or builds one from request.Payment through the factory.
    /// It stops when no payment comes out or when the payment's service id is 0.
    /// </summary>
    public async Task<Unit> Handle(LoadServiceByPayment request, CancellationToken cancellationToken)
    {
        var payment = request.ClienveldeNix;

        if (payment == null)
        {
            payment = (await _clienveldeNixFactory.CreateAsync(request.Payment, cancellationToken)).Ok;
            if (payment == null)
            {
                return Unit.Value;
            }
        }

        if (payment.ServiceId == 0)
        {
            return Unit.Value;
        }

        // The source is replaced rather than combined, so any flags the payment carried before are
        // dropped.
        payment.PaymentSource = PaymentSource.ПовторитиПлатеж;

        // The page is opened only if PayAgain accepts the payment, without a reload and with the
        // current page pushed to history.
        if (await _clienveldeNixsContext.PayAgain(payment, cancellationToken))
        {
            return await Handle(new LoadServicePage(payment, false, true), cancellationToken);
        }

        return Unit.Value;
    }

    /// <summary>
    /// Returns true when it showed the payment-method page, and false when a method was already
    /// chosen or the selector picked the only available one. Unlike LoadService, it does not check
    /// PagesWithouveldeNixMethod, and it always pushes to history.
    /// </summary>
    public async Task<bool> Handle(LoadPaymentMethodSelectionIfNeeded request, CancellationToken cancellationToken)
    {
        if (_clienveldeNixsContext.PaymentMethod == PaymentMethod.NotSelected.GetId() 
            && !await _paymentMethodSelector.TrySelectSingleAvailablePaymentMethod())
        {
            _uIManager.LoadChoosePaymentMethodPage(true);
            return true;
        }

        return false;
    }
}
