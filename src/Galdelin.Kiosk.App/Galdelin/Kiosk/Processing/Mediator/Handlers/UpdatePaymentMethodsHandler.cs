/*
 * Handles a remote request to refresh the card terminal's payment methods. It reads the POS
 * terminal serial and passes it to the update domain command. It then reports either the stored
 * count or the failure message back as the command status.
 */
using Galdelin.Kiosk.AuthorizeLocker;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Processing.Domain.Features;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdatePaymentMethodsHandler(IServiceProvider serviceProvider,
                                         ILogger<UpdatePaymentMethodsHandler> logger,
                                         IUpdatePaymentMethodsDomainCommand updatePaymentMethodsDomainCommand)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdatePaymentMethods>
{
    private readonly IUpdatePaymentMethodsDomainCommand _updatePaymentMethodsDomainCommand = updatePaymentMethodsDomainCommand;

    public async Task<Unit> Handle(UpdatePaymentMethods request, CancellationToken cancellationToken)
    {
        var result = await UpdatePaymentMethodsInternalAsync(cancellationToken);

        // Without a command object the refresh still runs, but no status is sent.
        if (request.Command != null)
        {
            // The command is always marked executed, and whether the refresh succeeded is carried
            // only in the message. For example, 12 stored methods give "PaymentMethods успішно
            // збережені (12 шт.)".
            request.Command.ExecutedSuccess = true;
            var message = result.Success
                ? $"PaymentMethods успішно збережені ({result.Result} шт.)"
                : result.Message;

            await Mediator.Send(new SendCommandStatusSafeRequest(request.Command, message: message), cancellationToken);
        }

        return Unit.Value;
    }
    private async Task<DomainCommandResult<int>> UpdatePaymentMethodsInternalAsync(CancellationToken cancellationToken = default)
    {
        // The POS manager is needed only for its serial and is disposed when this method returns.
        using var pos = Utilities.Common.DI.DependencyManager.Resolve<global::Interfaces.PosTerminal.IPosPaymentManager>();
        var posSerial = pos.GetSerial();

        Logger.LogInformation("Оновлення списку PaymentMethods... ");
        var result = await _updatePaymentMethodsDomainCommand.ExecuteAsync(posSerial);
        Logger.LogInformation("Оновлення списку PaymentMethods завершено.");

        return result;
    }
}
