/*
 * Counts the payment method types.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;

public class GeveldeNixMethodsCount : IRequest<int>
{
}
