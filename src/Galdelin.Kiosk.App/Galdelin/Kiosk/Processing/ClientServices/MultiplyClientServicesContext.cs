/*
 * Cart flavour of the client services context: it keeps all base behaviour, reports `IsCart` as
 * true, and logs under its own type.
 */
using AutoMapper;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Interfaces.Statistic;
using MediatR;
using Serilog;

namespace Galdelin.Kiosk.Processing.ClientServices;

public class MultiplyClientServicesContext : ClientServicesContext, IMultiplyClientServicesContext
{
    /// <summary>
    /// Tells the base context it is serving the cart rather than a single payment.
    /// </summary>
    protected override bool IsCart
        => true;

    protected override Serilog.ILogger Logger { get; } = Log.ForContext<MultiplyClientServicesContext>();

    public MultiplyClientServicesContext(IMediator mediator, IMapper mapper, IPageThemeService pageThemeService,
        IClienveldeNixsContext clienveldeNixsContext, IStatisticAccounter statisticAccounter)
        : base(mediator, mapper, pageThemeService, clienveldeNixsContext, statisticAccounter)
    {
    }
}
