/*
 * Serves the sending cycle for service statistics. One request fetches the records the repository
 * reports as ready to send. Another marks a given list as sent, and a third deletes sent records
 * using the request's BeforeDate. All work is done by ServiceStatisticRepository, and the two
 * write handlers return Unit once it completes.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.ServiceStatistics;
using Galdelin.Kiosk.Data.Model.Statistic;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.ServiceStatistics;

public class ServiceStatisticHandler(ServiceStatisticRepository serviceStatisticRepository)
    : IRequestHandler<DeleteSentServiceStatisticForPeriod>,
        IRequestHandler<DeleteSentServiceStatisticForPeriod, Unit>,
        IRequestHandler<GetServiceStatisticsReadyToSend, List<ServiceStatistic>>,
        IRequestHandler<MarkServiceStatisticsAsSent>,
        IRequestHandler<MarkServiceStatisticsAsSent, Unit>
{
    public async Task<Unit> Handle(DeleteSentServiceStatisticForPeriod request, CancellationToken cancellationToken)
    {
        await serviceStatisticRepository.DeleteSentForPeriodAsync(request.BeforeDate, cancellationToken);
        return Unit.Value;
    }

    public Task<List<ServiceStatistic>> Handle(GetServiceStatisticsReadyToSend request,
        CancellationToken cancellationToken)
        => serviceStatisticRepository.GetServiceStatisticsToSendAsync(cancellationToken);

    public async Task<Unit> Handle(MarkServiceStatisticsAsSent request, CancellationToken cancellationToken)
    {
        // CancellationToken.None is passed instead of the handler's token, so cancelling the
        // request does not interrupt the marking.
        await serviceStatisticRepository.MarkServiceStatisticsAsSendAsync(request.ServiceStatistics,
            CancellationToken.None);
        return Unit.Value;
    }
}
