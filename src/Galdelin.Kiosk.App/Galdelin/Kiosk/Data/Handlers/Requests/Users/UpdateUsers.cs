/*
 * Adds or replaces the given users.
 */
using Galdelin.Kiosk.Data.Model;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Users;

public class UpdateUsers : IRequest<Unit>
{
    public List<User> Users { get; }

    public UpdateUsers(List<User> users)
    {
        Users = users;
    }
}
