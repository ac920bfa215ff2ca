/*
 * Marks the given kiosk statistics as sent.
 */
using Galdelin.Kiosk.Data.Model.Statistic;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.KioskStatistics;

public class MarkKioskStatisticsAsSent : IRequest<Unit>
{
    public List<KioskStatistic> KioskStatistics { get; }

    /// <summary>
    /// The list is kept by reference, so entries the caller changes after sending are seen by the
    /// handler.
    /// </summary>
    public MarkKioskStatisticsAsSent(List<KioskStatistic> kioskStatistics)
    {
        KioskStatistics = kioskStatistics;
    }
}
