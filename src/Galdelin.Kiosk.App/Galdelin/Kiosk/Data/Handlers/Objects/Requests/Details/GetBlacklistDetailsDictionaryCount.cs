/*
 * Counts the payment detail keys that are never shown.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Details;

public class GetBlacklistDetailsDictionaryCount : IRequest<int>
{
}
