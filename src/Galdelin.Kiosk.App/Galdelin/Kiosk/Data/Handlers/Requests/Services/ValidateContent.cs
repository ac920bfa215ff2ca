/*
 * Checks the downloaded service content against the database; answers the number of problems found.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class ValidateContent : IRequest<int>
{
}
