/*
 * Asks for the user with the given login.
 */
using Galdelin.Kiosk.Data.Model;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Users;

public class GetUser : IRequest<User>
{
    public string UserLogin { get; }

    public GetUser(string userLogin)
    {
        UserLogin = userLogin;
    }
}
