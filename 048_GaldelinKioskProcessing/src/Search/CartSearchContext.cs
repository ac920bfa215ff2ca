using AutoMapper; using Galdelin.Kiosk.Common; using Galdelin.Kiosk.Common.Enums;
using Galdelin.Kiosk.Common.Events;
using Galdelin.Kiosk.Common.Events.Search;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.ViewModels.SurveillanceCamera;
using Galdelin.Kiosk.Data.Handlers.Requests.Configuration;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Lockers;
using Galdelin.Kiosk.Data.Handlers.Requests.Search;
using Galdelin.Kiosk.Data.Handlers.Requests.SurveillanceCamera;
using Interfaces.CashValidator.Dto;
using Interfaces.CashValidator.Enums;
using MediatR; 
using Microsoft.Extensions.Logging; using Galdelin.Kiosk.Data.Handlers.Objects.Requests.SurveillanceCamera; 
 
namespace Galdelin.Kiosk.Processing.Search; 
 
public class CartSearchContext : SearchContext, ICartSearchContext 
{ 
    public CartSearchContext(IMapper mapper, IMediator mediator) : base(mapper, mediator) 
    { 
    } 
    protected override bool IsCart => true;
}
