/*
 * Counts the payment detail display rules.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Details;

public class GetDetailsDictionaryCount : IRequest<int>
{
}
