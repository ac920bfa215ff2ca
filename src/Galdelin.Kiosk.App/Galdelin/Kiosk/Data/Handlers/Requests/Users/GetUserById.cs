/*
 * Asks for the user with the given id.
 */
using Galdelin.Kiosk.Data.Model;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Users;

public class GetUserById : IRequest<User>
{
    public int UserId { get; }

    public GetUserById(int userId)
    {
        UserId = userId;
    }
}
