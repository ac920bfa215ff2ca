/*
 * Handles the server's command to create a new database: once the kiosk is on its default page,
 * the database file is moved to its Backup folder and an empty one is created; the result goes to
 * the server and the application restarts, so that its start builds the tables and fills them
 * from the server again.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class CreateNewDBHandler(IServiceProvider serviceProvider, ILogger<CreateNewDBHandler> logger,
    IDbService dbService, IDefaultPageWaiter defaultPageWaiter)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<CreateNewDBCommand>
{
    public async Task<Unit> Handle(CreateNewDBCommand request, CancellationToken cancellationToken)
    {
        await defaultPageWaiter.WaitAsync(ct: cancellationToken);

        LogStartCommand("Створення нової БД...");
        dbService.Recreate();
        await SendCommandResult(request, true, "Створено нову БД, попередню збережено в теці Backup.", cancellationToken);
        LogEndCommand("Нову БД створено, перезапуск застосунку.");

        ApplicationController.Restart();
        return Unit.Value;
    }
}
