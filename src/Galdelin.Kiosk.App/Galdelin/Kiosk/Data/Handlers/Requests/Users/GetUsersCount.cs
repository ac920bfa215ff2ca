/*
 * Counts the users.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Users;

public class GetUsersCount : IRequest<int>
{
}
