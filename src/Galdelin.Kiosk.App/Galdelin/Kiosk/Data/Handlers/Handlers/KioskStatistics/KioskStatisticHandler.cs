/*
 * Lets a caller fetch the kiosk usage statistics still waiting to be sent and then flag a given
 * batch as sent, with both steps delegated to ServiceStatisticRepository.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.KioskStatistics;
using Galdelin.Kiosk.Data.Model.Statistic;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.KioskStatistics;

public class KioskStatisticHandler :
  IRequestHandler<MarkKioskStatisticsAsSent>,
  IRequestHandler<GetKioskStatisticsReadyToSend, List<KioskStatistic>>
{
    private readonly ServiceStatisticRepository _serviceStatisticRepository;

    public KioskStatisticHandler(ServiceStatisticRepository serviceStatisticRepository)
    {
        _serviceStatisticRepository = serviceStatisticRepository;
    }

    /// <summary>
    /// The caller hands back the KioskStatistic objects themselves rather than ids, usually the
    /// list a previous GetKioskStatisticsReadyToSend returned.
    /// </summary>
    public async Task<Unit> Handle(MarkKioskStatisticsAsSent request, CancellationToken cancellationToken)
    {
        await _serviceStatisticRepository.MarkStatisticsAsSentAsync(request.KioskStatistics, cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// This returns the repository's task directly, with no awaiting or filtering here.
    /// </summary>
    public Task<List<KioskStatistic>> Handle(GetKioskStatisticsReadyToSend request, CancellationToken cancellationToken)
    {
        return _serviceStatisticRepository.GetStatisticsToSendAsync(cancellationToken);
    }
}
