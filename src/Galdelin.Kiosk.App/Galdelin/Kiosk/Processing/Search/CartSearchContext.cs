/*
 * Search context for the cart: it reuses all of SearchContext's behaviour through the base
 * constructor and only overrides IsCart to return true.
 */
using AutoMapper; using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.CashValidator.Enums;
using MediatR; 
using Microsoft.Extensions.Logging; 
 
namespace Galdelin.Kiosk.Processing.Search; 
 
public class CartSearchContext : SearchContext, ICartSearchContext 
{ 
    public CartSearchContext(IMapper mapper, IMediator mediator) : base(mapper, mediator) 
    { 
    } 
    protected override bool IsCart => true;
}
