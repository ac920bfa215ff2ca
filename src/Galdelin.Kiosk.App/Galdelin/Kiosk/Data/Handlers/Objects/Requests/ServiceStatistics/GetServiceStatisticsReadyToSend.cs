/*
 * Asks for the service statistics to send.
 */
using Galdelin.Kiosk.Data.Model.Statistic;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.ServiceStatistics;

public class GetServiceStatisticsReadyToSend : IRequest<List<ServiceStatistic>>
{
}
