/*
 * Answers user-related MediatR requests by handing their fields straight to UsersRepository. The
 * requests are a user count, a bulk write of the request's users, a lookup by login or by id, and
 * setting one user's flag for e-mailing the cash collection receipt. No handler validates or maps
 * anything; each awaits the repository and returns its result, or Unit.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Users;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Others;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers;

public class UsersHandler(UsersRepository usersRepository)
    : IRequestHandler<GetUsersCount, int>,
        IRequestHandler<UpdateUsers, Unit>,
        IRequestHandler<GetUser, User>,
        IRequestHandler<GetUserById, User>,
        IRequestHandler<UpdateUserNeedToSendEncashmentCheckToEmail, Unit>
{
    public Task<int> Handle(GetUsersCount request, CancellationToken cancellationToken)
        => usersRepository.GetCountAsync(cancellationToken);

    public async Task<Unit> Handle(UpdateUsers request, CancellationToken cancellationToken)
    {
        await usersRepository.UpdateAsync(request.Users, cancellationToken);
        return Unit.Value;
    }

    public async Task<User?> Handle(GetUser request, CancellationToken cancellationToken)
    {
        // The repository's result is returned as is, so a login with no match reaches the sender
        // as null.
        User? user = await usersRepository.GetUserAsync(request.UserLogin, cancellationToken);
        return user;
    }

    public async Task<User> Handle(GetUserById request, CancellationToken cancellationToken)
    {
        User? user = await usersRepository.GetUserByIdAsync(request.UserId, cancellationToken);
        return user;
    }

    public async Task<Unit> Handle(UpdateUserNeedToSendEncashmentCheckToEmail request,
        CancellationToken cancellationToken)
    {
        // The id and the new flag value are passed unchanged to a single repository update.
        await usersRepository.UpdateNeedToSendEncashmentCheckToEmailByUserId(request.UserId,
            request.NeedToSendEncashmentCheckToEmail, cancellationToken);
        return Unit.Value;
    }
}
