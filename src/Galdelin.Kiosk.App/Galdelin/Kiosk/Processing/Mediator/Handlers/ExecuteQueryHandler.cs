/*
 * Handles the server's query command: the SQL text in the command's ExtendedData runs against the
 * kiosk database. A delete, insert or update reports how many rows it changed; a select's rows are
 * written as CSV, packed with 7-Zip and uploaded under the command's id, as the logs command
 * uploads its files. Text whose first word is none of these is refused.
 */
using Archivers.Interfaces;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ExecuteQueryHandler(IServiceProvider serviceProvider, ILogger<ExecuteQueryHandler> logger,
    IExecuteQuery executeQuery, ISevenZipArchiver sevenZipArchiver)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<ExecuteQueryRequest>
{
    public async Task<Unit> Handle(ExecuteQueryRequest request, CancellationToken cancellationToken)
    {
        var command = request.Command;
        var queryText = command?.ExtendedData;
        LogStartCommand($"Виконання запиту: {queryText}");

        string message;
        switch (queryText?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToLower())
        {
            case "delete":
                message = $"Видалено {await executeQuery.ExecuteOtherQueryAsync(queryText, cancellationToken)} рядків.";
                break;
            case "insert":
                message = $"Вставлено {await executeQuery.ExecuteOtherQueryAsync(queryText, cancellationToken)} рядків.";
                break;
            case "update":
                message = $"Оновлено {await executeQuery.ExecuteOtherQueryAsync(queryText, cancellationToken)} рядків.";
                break;
            case "select":
                var csv = await executeQuery.ExecuteSelectQueryAsync(queryText, cancellationToken);
                var (fileName, data) = await sevenZipArchiver.CompressAsync("queryResults.csv", System.Text.Encoding.UTF8.GetBytes(csv), cancellationToken);
                await UpdatesApiClient.SendLogsAsync(command.KioskCommandID, fileName, data, cancellationToken);
                message = $"Результат запиту відправлено: {fileName}.";
                break;
            default:
                await SendCommandResult(request, false, "Не вдалося розпізнати запит.", cancellationToken);
                return Unit.Value;
        }

        await SendCommandResult(request, true, message, cancellationToken);
        LogEndCommand(message);
        return Unit.Value;
    }
}
