/*
 * Renews the terminal certificate on remote command. It checks that the terminal id is known and
 * takes the encashment manager's exclusive lock. It then generates a key pair and CSR locally and
 * sends the CSR, together with identifying serial numbers, to the certificates API. The returned
 * certificate is joined with the private key and imported, and an event is logged. The accessor
 * and the database password are then switched over, payment-signing keys are regenerated for the
 * new certificate, and the software restarts. Failures before the restart are reported back as a
 * failed result carrying the exception message.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.Certificates.Common.Helpers;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Hardware;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.Certificates;
using Galdelin.Kiosk.Interfaces.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Kiosk;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class RegenerateKioskCertificateHandler : BaseCommandHandler,
        IRequestHandler<RegenerateKioskCertificateRequest>
    {
        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly ICertificateAccessor _certificateAccessor;
        private readonly ICertificateImporter _certificateImporter;
        private readonly ICertificatesApiClient _certificatesApiClient;
        private readonly ITerminalIdAccessor _terminalIdAccessor;
        private readonly ICertificateManager _certificateManager;
        private readonly IDbCryptoService _dbCryptoService;
        private readonly IDbService _dbService;
        private readonly IHardwareInformation _hardwareInformation;
        private readonly Common.Interfaces.Events.IEventLogService _eventLogService;
        private readonly IEncashmentManager _encashmentManager;

        public RegenerateKioskCertificateHandler(IServiceProvider serviceProvider,
            ILogger<RegenerateKioskCertificateHandler> logger,
            IPaymentsReceiver paymentsReceiver,
            ICertificateAccessor certificateAccessor,
            ICertificateImporter certificateImporter,
            ICertificateManager certificateManager,
            ICertificatesApiClient certificatesApiClient,
            ITerminalIdAccessor terminalIdAccessor,
            IDbCryptoService dbCryptoService,
            IDbService dbService,
            IHardwareInformation hardwareInformation,
            Common.Interfaces.Events.IEventLogService eventLogService,
            IEncashmentManager encashmentManager) : base(serviceProvider, logger)
        {
            _paymentsReceiver = paymentsReceiver;
            _certificateAccessor = certificateAccessor;
            _certificateImporter = certificateImporter;
            _certificatesApiClient = certificatesApiClient;
            _certificateManager = certificateManager;
            _terminalIdAccessor = terminalIdAccessor;
            _dbCryptoService = dbCryptoService;
            _dbService = dbService;
            _hardwareInformation = hardwareInformation;
            _eventLogService = eventLogService;
            _encashmentManager = encashmentManager;
        }

        /// <summary>
        /// Upper bound for waiting on the exclusive encashment lock; at two minutes, the log line
        /// reports 120 s.
        /// </summary>
        private static readonly TimeSpan EncashmentWaitTimeout = TimeSpan.FromMinutes(2);

        public async Task<Unit> Handle(RegenerateKioskCertificateRequest request, CancellationToken cancellationToken)
        {
            LogStartCommand("Генеарція нового сертифікату терміналу...");

            KioskCommand kioskCommand = request.Command;
            ICashValidator validator = _paymentsReceiver.Validator;
            try
            {
                KioskArguments kioskArguments = new(kioskCommand.RawArgs);
                // The user id comes from the command's user_id argument. It is recorded both in
                // the API request and in the event log.
                int userId = kioskArguments["user_id"].ToInt();
                int? kioskId = _terminalIdAccessor.TerminalId;
                // A missing id and the value -1 both stop the command. The message prints -1 for a
                // missing id, so the two cases read the same in the log.
                if (kioskId is null || kioskId == -1)
                {
                    string message = $"Генерація нового сертифікату неможлива, не вдадалось отримати kioskId({kioskId ?? -1}).";
                    Logger.LogWarning(message);
                    if (kioskCommand is not null)
                    {
                        kioskCommand.ErrorMessage = message;
                        kioskCommand.ExecutedSuccess = false;
                        await SendCommandResultSafe(kioskCommand, token: cancellationToken);
                    }
                    return Unit.Value;
                }

                // Захоплюємо exclusive-локер: генеруємо ключі підпису платежів тільки
                // коли зараз немає жодної інкасації (read або exclusive).
                Logger.LogInformation("Очікування завершення інкасації (макс. {0} с)...", EncashmentWaitTimeout.TotalSeconds);
                using IDisposable? encashmentExclusiveLock = await _encashmentManager.TryAcquireExclusiveAsync(EncashmentWaitTimeout, cancellationToken);
                // A null lock means the exclusive lock was not obtained within the timeout. That
                // failure is sent with the default token rather than the request's token. A lock
                // that is obtained stays held until the try block ends, covering the import, the
                // key regeneration and the Restart call.
                if (encashmentExclusiveLock is null)
                {
                    Logger.LogWarning("Генерація нового сертифікату неможлива. Виконується інкасація.");
                    await SendCommandResult(kioskCommand, false, "Генерація нового сертифікату неможлива. Виконується інкасація.", default);
                    return Unit.Value;
                }

                string certSerialNumber = _certificateAccessor.Certificate.SerialNumber;
                string winCode = OsHelper.GetSystemSerial();
                string hddCode = await _hardwareInformation.HDDSerialNumber(cancellationToken);
                // With no validator, the bill acceptor serial is sent as an empty string.
                // Surrounding whitespace is trimmed.
                string bvSn = (validator?.SerialNumber ?? string.Empty).Trim();
                int kmId = (int)kioskId;
                // Локально генеруємо ключову пару + CSR
                var csr = CertificateSigningRequestHelper.GenerateCSR(kmId);

                // Готуємо запит до API
                var certificateGenerationArgs = new CertificateGenerationArgs()
                {
                    KioskID = kmId,
                    UserID = userId,
                    CertificateSerial = certSerialNumber,
                    WindowsSerial = winCode,
                    BillAcceptorSerialNumber = bvSn,
                    HddSerialNumber = hddCode,
                    CsrPem = csr.CsrPem
                };

                // Викликаємо API, отримуємо DER цертифікату
                byte[] certificateData = await _certificatesApiClient.GenerateRemoteAsync(certificateGenerationArgs);
                // When the API returns null, this branch is skipped: no certificate is imported,
                // a failed result is sent and no restart happens.
                if (certificateData is not null)
                {
                    // Додаємо приватний ключ до отриманого сертифікату
                    var certificate = _certificateImporter.Import(CertificateSigningRequestHelper.AddPrivateKeyToCertificate(certificateData, kioskId.ToString(), csr),
                        kioskId.ToString());

                    // The event text appends the previous serial only when it is non-empty. For
                    // userId 42 and serial "AB12" it reads "Користувач: userId = 42. Попередній
                    // номер сертифікату: AB12".
                    await Mediator.Send(new AddEventLog(EventSource.SendCommand, EventCode.NewCertificateRegenerate,
                        $"Користувач: userId = {userId}.{(string.IsNullOrEmpty(certSerialNumber) ? string.Empty : " Попередній номер сертифікату: " + certSerialNumber)}", false), default);
                    try
                    {
                        // Only SqliteCryptoExeption is handled here. Any other exception from
                        // these two calls reaches the outer catch, so the command fails and no
                        // restart happens.
                        _certificateAccessor.NewCertificateImported(certificate);
                        _dbCryptoService.ResetDbPassword();
                    }
                    catch (SqliteCryptoExeption exceptionCrypto)
                    {
                        Logger.Error(exceptionCrypto, exceptionCrypto.Message);
                        await _eventLogService.AddToEventLogAsync(EventSource.DatabaseController, EventCode.DbDecryptionError, "БД буде перестворено.");
                        // After a crypto failure the database is recreated, and the flow continues
                        // with key regeneration.
                        _dbService.Recreate();
                    }

                    // Після імпорту нового клієнтського сертифікату (ручний/адмін-flow)
                    // оновлюємо ключі підпису платежів ТР-109 під новий сертифікат.
                    try
                    {
                        // Old signing keys are cleared before new ones are generated from the
                        // imported certificate.
                        _certificateManager.ClearSignKeys();
                        _certificateManager.GenerateNewKeys(certificate, true);
                    }
                    catch (Exception keysEx)
                    {
                        // A key-generation failure is reported as a failed command. The software
                        // still restarts, and the start generates the missing keys.
                        Logger.Error(keysEx, $"Помилка під час генерації ключів підпису платежів.\n{keysEx.Message}");
                        kioskCommand.ExecutedSuccess = false;
                        kioskCommand.ErrorMessage = $"Помилка під час генерації ключів підпису платежів. {keysEx.Message}";
                    }

                    LogEndCommand("Генерація нового сертифікату завершена.");
                    // The result is sent before Restart is called, while the encashment
                    // lock is still held.
                    await SendCommandResultSafe(kioskCommand, token: cancellationToken);
                    ApplicationController.Restart();
                }
                else
                {
                    string message = "Генерація нового сертифікату неможлива, не вдалось отримати дані сертифікату.";
                    Logger.LogWarning(message);
                    await SendCommandResult(kioskCommand, false, message, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Reached from any failure not handled inside, including cancellation. By this
                // point, leaving the try block has already released the encashment lock if it was
                // taken.
                Logger.Error(ex);
                await SendCommandResult(kioskCommand, false, ex.Message, cancellationToken);
            }

            return Unit.Value;
        }
    }
}
