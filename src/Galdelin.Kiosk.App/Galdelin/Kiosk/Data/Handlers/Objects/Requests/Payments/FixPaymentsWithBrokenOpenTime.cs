/*
 * Rewrites the times of unsent payments that lie in the future; answers how many were fixed.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;

public class FixPaymentsWithBrokenOpenTime : IRequest<int>
{
}
