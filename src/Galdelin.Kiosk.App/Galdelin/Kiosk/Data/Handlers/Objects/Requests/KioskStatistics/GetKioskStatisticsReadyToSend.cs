/*
 * Asks for the kiosk statistics to send.
 */
using Galdelin.Kiosk.Data.Model.Statistic;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.KioskStatistics;

public class GetKioskStatisticsReadyToSend : IRequest<List<KioskStatistic>>
{
}
