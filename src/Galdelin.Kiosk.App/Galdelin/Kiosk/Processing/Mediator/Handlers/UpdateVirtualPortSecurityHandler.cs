/*
 * Handles the port-security command by flipping the Virtual_port_security kiosk setting and
 * reporting the outcome. Exceptions other than cancellation are logged and sent back as a failed
 * result.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Interfaces.DB;
using Interfaces.DB.Enums;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateVirtualPortSecurityHandler(
    IServiceProvider serviceProvider,
    ILogger<UpdateVirtualPortSecurityHandler> logger,
    IDBSettingsConfig dbSettingsConfig)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateVirtualPortSecurityRequest>
{
    private readonly IDBSettingsConfig _dbSettingsConfig = dbSettingsConfig;

    public async Task<Unit> Handle(UpdateVirtualPortSecurityRequest request, CancellationToken cancellationToken)
    {
        try
        {
            Logger.LogInformation("Выполнение команды на обновление безопасности работы с портами");

            // A missing or empty value is stored as "False". Otherwise the value is inverted, so
            // "True" becomes "False" and "False" becomes "True". Convert.ToBoolean ignores case,
            // but other text throws FormatException, which the catch reports as a failure with the
            // setting unchanged.
            var value = _dbSettingsConfig.GetConfigValue(KioskConfigParameters.Virtual_port_security);
            if (string.IsNullOrEmpty(value))
                _dbSettingsConfig.AddToKioskConfigSettings(KioskConfigParameters.Virtual_port_security, "False");
            else
            {
                var virtualPortSecurity = Convert.ToBoolean(value);
                _dbSettingsConfig.AddToKioskConfigSettings(KioskConfigParameters.Virtual_port_security, (!virtualPortSecurity).ToString());
            }

            await SendCommandResult(request, token: cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Error(ex);

            await SendCommandResult(request, false, ex.Message, cancellationToken);
        }

        return Unit.Value;
    }
}
