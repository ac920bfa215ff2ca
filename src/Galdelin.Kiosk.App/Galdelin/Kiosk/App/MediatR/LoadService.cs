/*
 * Carries a MediatR request to open a service, copying the service's id, name and button flag from
 * either a ServiceDto or an IClientService. The optional flags choose the target context, page
 * reload, history handling and statistics source that LoadServiceHandler applies.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.App.Models;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using MediatR;

namespace Galdelin.Kiosk.App.MediatR;

public class LoadService : IRequest
{
    public int Id { get; }

    public string Name { get; }

    public bool IsButton { get; }

    public IReadOnlyList<Variable> Variables { get; init; }
    
    /// <summary>
    /// Null lets the handler decide: it pushes before the payment-method page, and before a service
    /// page only when the request is not for the cart.
    /// </summary>
    public bool? PushCurrentToHistory { get; init; }
    
    public bool NeedCloseDialogWindow { get; init; } = true;
    
    public bool ReloadPage { get; }
    
    public bool IsCart { get; }
    
    public ServiceStatisticType? ServiceStatisticType { get; }
    
    public bool IsSearch { get; }
    
    public bool IsNew { get; }

    /// <summary>
    /// Here IsNew comes only from the isNew argument.
    /// </summary>
    public LoadService(
        ServiceDto serviceDto,
        bool reloadPage = false,
        bool isCart = false,
        ServiceStatisticType? serviceStatisticType = null,
        bool isSearch = false,
        bool isNew = false
        )
    {
        Id = serviceDto.Id;
        Name = serviceDto.Name;
        IsButton = serviceDto.IsButton;
        ReloadPage = reloadPage;
        IsCart = isCart;
        ServiceStatisticType = serviceStatisticType;
        IsSearch = isSearch;
        IsNew = isNew;
    }

    public LoadService(
        IClientService service,
        bool reloadPage = false,
        bool isCart = false,
        ServiceStatisticType? serviceStatisticType = null,
        bool isSearch = false,
        bool isNew = false
        )
    {
        Id = service.Id;
        Name = service.Name;
        IsButton = service.IsButton;
        ReloadPage = reloadPage;
        IsCart = isCart;
        ServiceStatisticType = serviceStatisticType;
        IsSearch = isSearch;
        // A service already marked new stays new even when isNew is false.
        IsNew = isNew || service.IsNew;
    }
}
