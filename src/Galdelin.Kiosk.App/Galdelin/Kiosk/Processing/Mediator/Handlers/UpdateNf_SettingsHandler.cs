/*
 * Applies a remote on/off switch for the contactless reader. It reads the use_nfc_reader argument
 * and saves it into the device settings. When the reader is enabled, it checks the
 * already-initialised device or runs a search, then records whether the reader was found. The
 * outcome, with the reader model when known, goes into the command's ErrorMessage text. The
 * command is always sent back through SendCommandResult, even after a caught error.
 */
using Galdelin.Kiosk.AuthorizeLocker;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateNfсSettingsHandler(IServiceProvider serviceProvider, ILogger<UpdateNfсSettingsHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateNfсSettings>
{
    public async Task<Unit> Handle(UpdateNfсSettings request, CancellationToken cancellationToken)
    {
        LogStartCommand($"Завантаження налутвань для NFC сервера...");
        var command = request.Command;
        try
        {
            bool useNfcReader = false;
            bool foundNfcReader = false;
            string nfcReaderModel = string.Empty;
            // Disposed when Handle returns, after the found flag and the model have been read from
            // its Device.
            using var nfcReader = Utilities.Common.DI.DependencyManager.Resolve<global::Interfaces.Device.IDeviceSearchManager<global::Interfaces.Device.Readers.Nfc.INfcReader>>();
            if (!string.IsNullOrEmpty(command.RawArgs))
            {
                var args = new SendLog.KioskArguments(command.RawArgs);
                // Only the exact value "1" enables the reader. A missing argument, empty RawArgs
                // or any other value leaves it false, which switches the reader off.
                useNfcReader = args["use_nfc_reader"] is not null and "1";
            }
            // The setting is saved before any probing, so it persists even when the search below
            // fails or throws.
            SettingsManager.Settings.DeviceSettings.UseNfcReader = useNfcReader;
            SettingsManager.Save();
            if (useNfcReader)
            {
                Logger.LogInformation("Вмикаємо викорисання NFC Reader.");
                if (nfcReader.Device.IsInitialized)
                {
                    Logger.LogInformation("NFC Reader є в системі.");
                    foundNfcReader = true;
                }
                else
                {
                    Logger.LogInformation("NFC Reader не знайдено, починаємо пошук...");
                    var found = nfcReader.Search();
                    if (found)
                    {
                        Logger.LogInformation("NFC Reader знайдено.");
                        foundNfcReader = true;
                    }
                    else
                    {
                        Logger.LogInformation("NFC Reader не знайдено.");
                    }
                }
                if (foundNfcReader)
                    nfcReaderModel = nfcReader.Device.GetModel();
            }
            else
            {
                Logger.LogInformation("Вимикаємо викорисання NFC Reader.");
            }
            // Assigned on both paths, so disabling the reader always clears the found flag.
            nfcReader.Device.IsFound = foundNfcReader;

            command.ExecutedSuccess = true;
            // When disabling, no message is set. When enabling, a found reader with model "X"
            // yields "NFC Reader знайдено (X).", and a missing reader yields "NFC Reader не
            // знайдено.".
            if (useNfcReader)
                command.ErrorMessage = foundNfcReader ? $"NFC Reader знайдено {(!string.IsNullOrEmpty(nfcReaderModel) ? $"({nfcReaderModel})" : string.Empty)}." : "NFC Reader не знайдено.";
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Logger.LogError(e.Message);
            if (command is not null)
            {
                // Cancellation is not caught here. Any other failure marks the command failed,
                // with the exception text as its message.
                command.ExecutedSuccess = false;
                command.ErrorMessage = e.Message;
            }
        }

        await SendCommandResult(command, cancellationToken);
        Logger.LogInformation($"Завантаження налутвань для NFC сервера завершено.");
        return Unit.Value;
    }
}
