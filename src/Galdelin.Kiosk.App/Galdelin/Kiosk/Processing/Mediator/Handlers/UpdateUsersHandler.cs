/*
 * Handles the update-users command by fetching users from the updates API, mapping them to User
 * and sending an UpdateUsers request to store them. It then reports the count as a successful
 * result and publishes UsersUpdated. There is no try/catch, so a failed fetch or store propagates
 * and no result is sent.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateUsersHandler(IServiceProvider serviceProvider, ILogger<UpdateUsersHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateUsersRequest>
{
    public async Task<Unit> Handle(UpdateUsersRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Получение списка пользователей с сервера...");

        var users = await UpdatesApiClient.GetUsersAsync(cancellationToken);
        
        Logger.LogInformation("Получение списка пользователей с сервера завершено.");

        var message = $"Получено с сервера {users.Count()} пользователей";
        Logger.LogInformation(message);

        await Mediator.Send(new UpdateUsers(Mapper.Map<List<User>>(users)), cancellationToken);

        // The result is sent only after UpdateUsers has completed. UsersUpdated is published after
        // that, so listeners see the stored list.
        await SendCommandResult(request, true, message, cancellationToken);

        await Mediator.Publish(new UsersUpdated(), cancellationToken);

        LogEndCommand("Получение списка пользователей с сервера завершено.");

        return Unit.Value;
    }
}
