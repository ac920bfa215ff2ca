/*
 * Exposes service-menu state to the view: whether a login prompt is needed and which tab is
 * selected. Both values come from the shared service-menu context and pass through
 * DistinctUntilChanged, so the view sees only real changes. On disposal the context is cleared
 * unless the UI is still on a service-menu route.
 */
using System.Reactive.Linq;
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Interfaces.UI;
using MediatR;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

[PublicAPI]
[Timeoutable(300)]
public class ServiceMenuVM : ReactiveVM
{
    private readonly IServiceMenuContext _serviceMenuContext;
    private readonly IUIManager _uiManager;
    private readonly IMediator _mediator;

    /// <summary>
    /// Read inside the IsAuthorized projection. While it is true, authorization is required exactly
    /// when the context reports not authorized.
    /// </summary>
    private bool _canLogin = true;

    public ReactiveProperty<bool> AuthorizationRequired { get; }
    public ReactiveProperty<string> SelectTabItem { get; }

    public ServiceMenuVM(IServiceMenuContext serviceMenuContext, IMediator mediator, IUIManager uiManager)
    {
        _serviceMenuContext = serviceMenuContext;
        _mediator = mediator;
        _uiManager = uiManager;
        AuthorizationRequired = _serviceMenuContext.IsAuthorized
            .Select(authorized => _canLogin && !authorized)
            .DistinctUntilChanged()
            .ToReactiveProperty();

        SelectTabItem = _serviceMenuContext.SelectTabItem
            .DistinctUntilChanged()
            .ToReactiveProperty();
    }

    public override async Task OnCreatedAsync()
    {
        await base.OnCreatedAsync();
    }

    public override void Dispose()
    {

        // A null current page counts as outside the service menu, so the context is cleared. Any
        // path starting with /service-menu keeps the context for the next menu page.
        if (!(_uiManager.CurrentPageStr?.StartsWith("/service-menu") ?? false))
        {
            _serviceMenuContext.Clear();
        }

        base.Dispose();
    }
}
