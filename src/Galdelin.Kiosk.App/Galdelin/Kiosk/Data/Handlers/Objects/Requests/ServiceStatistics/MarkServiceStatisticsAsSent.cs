/*
 * Marks the given service statistics as sent.
 */
using Galdelin.Kiosk.Data.Model.Statistic;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.ServiceStatistics;

/// <summary>
/// MediatR request answering Unit; it holds the caller's list itself, not a copy, so changes made
/// to that list before handling are seen.
/// </summary>
public class MarkServiceStatisticsAsSent : IRequest<Unit>
{
    public List<ServiceStatistic> ServiceStatistics { get; }

    public MarkServiceStatisticsAsSent(List<ServiceStatistic> serviceStatistics)
    {
        ServiceStatistics = serviceStatistics;
    }
}
