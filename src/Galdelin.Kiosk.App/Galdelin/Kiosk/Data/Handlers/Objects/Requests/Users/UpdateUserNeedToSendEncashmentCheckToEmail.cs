/*
 * Sets whether the encashment check of a user is sent to the user's e-mail.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Users;

public class UpdateUserNeedToSendEncashmentCheckToEmail : IRequest<Unit>
{
    public int UserId { get; }

    public bool NeedToSendEncashmentCheckToEmail { get; }

    public UpdateUserNeedToSendEncashmentCheckToEmail(int userId, bool needToSendEncashmentCheckToEmail)
    {
        UserId = userId;
        NeedToSendEncashmentCheckToEmail = needToSendEncashmentCheckToEmail;
    }
}
