/*
 * Start page where the customer picks a service, excluded from idle timeouts. On creation it
 * resets the service display context and clears any payment data left in the client payments
 * context, awaiting that with ModelDisposedToken so the clear is cancelled if the page is
 * disposed. Group changes go to the display context, and a service tap sends a LoadService request
 * through MediatR.
 */
using AutoMapper;
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.MediatR;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.ClientPages;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using DotNetify;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels.Pages;

[PublicAPI]
[Timeoutable(false)]
public class LandingVM : ReactiveVM, ITimeoutable
{
    #region Fields

    private readonly IMediator _mediator;
    private readonly IMapper _mapper;
    private readonly IClienveldeNixsContext _clienveldeNixsContext;
    private readonly IClientServicesContext _clientServicesContext;
    private readonly IAppUIManager _appUIManager;

    #endregion

    #region Properties

    public ReactiveProperty<IEnumerable<ServiceDto>> Services { get; }

    public ReactiveProperty<IEnumerable<ServiceGroupDto>> Groups { get; }

    public ReactiveProperty<IClientServicesDisplayContext> DisplayContext { get; }

    #endregion

    public override async Task OnCreatedAsync()
    {
        // Resets first so the page opens without a group chosen on an earlier visit.
        _clientServicesContext.DisplayContext.Reset();

        await _clienveldeNixsContext.ClearAsync(ModelDisposedToken);

        await base.OnCreatedAsync();
    }

    #region Methods

    public void OnGroupIdChange(int? groupId)
    {
        // A null groupId is passed through unchanged to the display context.
        _clientServicesContext.DisplayContext.ChangeGroupId(groupId);
    }

    public async Task OnServiceClick(ServiceDto serviceDto)
    {
        // Cancelled through ModelDisposedToken if the page is disposed while the request is in
        // progress.
        await _mediator.Send(new LoadService(serviceDto), ModelDisposedToken);
    }

    #endregion
}
