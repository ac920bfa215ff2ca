/*
 * Applies a settings file sent by the server. It takes XML from the command's "config=" argument,
 * deserializes it into Settings and saves it through SettingsManager. It then reports the outcome
 * using the command's ExecutedSuccess and ErrorMessage, unless cancellation aborts the handler
 * before that point.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ApplyConfigFileFromServerHandler(IServiceProvider serviceProvider, ILogger<ApplyConfigFileFromServerHandler> logger) : BaseCommandHandler(serviceProvider, logger), IRequestHandler<ApplyConfigFileFromServer>
{
    public async Task<Unit> Handle(ApplyConfigFileFromServer request, CancellationToken cancellationToken)
    {
        Logger.LogInformation("Виконання команди на застосування налаштувань з сервера...");
        string? config = null;
        var command = request.Command;
        if (!string.IsNullOrEmpty(command.RawArgs) && command.RawArgs.StartsWith("config="))
        {
            // Remove drops the seven characters of "config=" and TrimEnd strips every trailing
            // semicolon, so "config=<Settings/>;" yields "<Settings/>".
            config = command.RawArgs.Remove(0, 7).TrimEnd(';');
        }

        // Missing arguments, arguments without the prefix, and a bare "config=" all end here as a
        // failure.
        if (string.IsNullOrEmpty(config))
        {
            command.ExecutedSuccess = false;
            command.ErrorMessage = "Не задано config в аргументах команди.";
        }
        else
        {
            try
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));

                using var textReader = new StringReader(config);
                var settings = (Settings)xmlSerializer.Deserialize(textReader);
                Logger.LogInformation($"Отримано налаштування з сервера версія:{settings?.Version}.");
                SettingsManager.Save(settings);

                command.ExecutedSuccess = true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A parse or save failure marks the command failed and appends the exception text;
                // cancellation is not caught and propagates.
                Logger.Error(ex);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage += ex.Message;
                }
            }
        }

        Logger.LogInformation("Виконання команди на застосування налаштувань з сервера завершено.");

        // Resolves to the overload that reports the stored ExecutedSuccess (null counts as
        // success) together with ErrorMessage.
        await SendCommandResult(command, cancellationToken);
        return Unit.Value;
    }
}
