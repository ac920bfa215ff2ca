/*
 * Re-registers the kiosk with the server when a remote command asks for it. It reads the user and
 * kiosk ids from the command arguments, collects hardware serial numbers, builds a certificate
 * signing request and sends all of these to the certificate API. A returned certificate is joined
 * with the request's private key, imported and made current. After that the database password is
 * reset, payment signing keys are regenerated, the result is reported and the application
 * restarts. The whole exchange runs while holding exclusive access from the encashment manager, so
 * it cannot overlap a cash collection.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.Certificates.Common.Helpers;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Hardware;
using Interfaces;
using Interfaces.Certificates;
using Galdelin.Kiosk.Interfaces.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Certificates;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;
using _interface = Interfaces.CashValidator;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class GenerateCertificateHandler : BaseCommandHandler,
        IRequestHandler<GenerateCertificateRequest>
    {
        /// <summary>
        /// Upper bound on the wait for a running cash collection to release exclusive access. After
        /// 5 minutes, logged as 300 seconds, the command is refused.
        /// </summary>
        private static readonly TimeSpan EncashmentWaitTimeout = TimeSpan.FromMinutes(5);

        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly ICertificateAccessor _certificateAccessor;
        private readonly ICertificateImporter _certificateImporter;
        private readonly ICertificatesApiClient _certificatesApiClient;
        private readonly ITerminalIdAccessor _terminalIdAccessor;
        private readonly ICertificateManager _certificateManager;
        private readonly IDbCryptoService _dbCryptoService;
        private readonly IDbService _dbService;
        private readonly IHardwareInformation _hardwareInformation;
        private readonly IEventLogService _eventLogService;
        private readonly IEncashmentManager _encashmentManager;

        public GenerateCertificateHandler(IServiceProvider serviceProvider,
            ILogger<GenerateCertificateHandler> logger, IPaymentsReceiver paymentsReceiver,
            ICertificateAccessor certificateAccessor, ICertificateImporter certificateImporter, ICertificateManager certificateManager,
            ICertificatesApiClient certificatesApiClient, ITerminalIdAccessor terminalIdAccessor, IDbCryptoService dbCryptoService, IDbService dbService, IHardwareInformation hardwareInformation,
            IEventLogService eventLogService, IEncashmentManager encashmentManager)
            : base(serviceProvider, logger)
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
        /// Errors thrown after the bill acceptor is read are caught at the end of the method. They
        /// are reported to the server as a failed command carrying the exception message.
        /// </summary>
        public async Task<Unit> Handle(GenerateCertificateRequest request, CancellationToken cancellationToken)
        {
            LogStartCommand("Перерегистрация в системе...");

            var command = request.Command;
            // Read once, before anything else. If there is no bill acceptor, re-registration stops
            // before any lock is taken or any request is built.
            _interface.ICashValidator cashValidator = _paymentsReceiver.Validator;
            try
            {
                // user_id is converted with ToInt. kiosk_id is kept as text because the helpers
                // and the importer receive it as a string; it is converted to a number only for
                // the request.
                var kioskArgs = new KioskArguments(command.RawArgs);
                int userId = kioskArgs["user_id"].ToInt();
                string terminalId = kioskArgs["kiosk_id"];

                // This serial is read before the new certificate replaces the current one, so both
                // the server and the success event get the serial of the certificate being
                // replaced.
                string certSerialNumber = _certificateAccessor.Certificate.SerialNumber;    // копия серийного номера сертификата для передачи на сервер.
                string winCode = OsHelper.GetSystemSerial();    // серийный номер компьютера (материнской платы, номер процессора и прочее)

                if (cashValidator == null)
                {
                    Logger.LogInformation("Перерегистрация невозможна. Купюрник не найден.");
                    await SendCommandResult(command, false,
                        "Перерегистрация невозможна. Купюрник не найден.", default);
                    return Unit.Value;
                }
                Logger.LogInformation("Очікування завершення інкасації (макс. {0} с)...", EncashmentWaitTimeout.TotalSeconds);
                // Disposing the returned handle at the end of the block releases exclusive access.
                // A null handle means access was not obtained within the timeout, and the command
                // is refused with a message.
                using (var exclusive = await _encashmentManager.TryAcquireExclusiveAsync(EncashmentWaitTimeout, cancellationToken))
                {
                    if (exclusive == null)
                    {
                        Logger.LogWarning("Перереєстрація неможлива. Виконується інкасація.");
                        await SendCommandResult(command, false, "Перереєстрація неможлива. Виконується інкасація.", default);
                        return Unit.Value;
                    }

                    // Prepares the cash cassette for re-registration for this user before any
                    // certificate work begins.
                    bool isTransactionsTablesBackup = await Mediator.Send(new EnsureCassetteReadyForReRegistrationRequest(userId), default);

                    string hddSerialNumber = await _hardwareInformation.HDDSerialNumber(cancellationToken);

                    // Нормализуем серийный номер купюрника: trim.
                    string billStackerSerialNumber = (cashValidator.SerialNumber ?? string.Empty).Trim();

                    // The requested kiosk id is the one the new certificate is issued for. It is
                    // compared further down with the id this kiosk currently holds.
                    int oldTerminalId = terminalId.ToInt();// получаем id старого киоска
                    // The same csr object must be kept until the returned certificate is joined
                    // with its private key.
                    CSR csr = CertificateSigningRequestHelper.GenerateCSR(oldTerminalId);
                    // -1 is used when no terminal id is known. A requested id such as 42 therefore
                    // differs from it, and the new-kiosk event is published.
                    int currentKioskid = _terminalIdAccessor.TerminalId ?? -1;
                    CertificateGenerationArgs certificateGenerationArgs = new CertificateGenerationArgs
                    {
                        KioskID = oldTerminalId,
                        UserID = userId,
                        CertificateSerial = certSerialNumber,
                        WindowsSerial = winCode,
                        BillAcceptorSerialNumber = billStackerSerialNumber,
                        HddSerialNumber = hddSerialNumber,
                        CsrPem = csr.CsrPem
                    };
                    // Получаем новый сертификат
                    byte[] newCertificate = await _certificatesApiClient.GenerateRemoteAsync(certificateGenerationArgs, default);

                    // Only a non-null certificate from the API leads to import, the database and
                    // key steps, the result report and the restart; a null one is reported as a
                    // failed command.
                    if (newCertificate != null)
                    {
                        // Получаем старый сертификат
                        X509Certificate2 oldCertificate = _certificateAccessor.Certificate;
                        // The returned certificate bytes are combined with the CSR's key first,
                        // and the result is imported under the kiosk id given in the command.
                        var newCert = CertificateSigningRequestHelper.AddPrivateKeyToCertificate(newCertificate, terminalId, csr);
                        X509Certificate2 cert = _certificateImporter.Import(newCert, terminalId);
                        // The event text always names the user. It appends the previous
                        // certificate serial only when that serial is not empty.
                        await Mediator.Send(new AddEventLog(EventSource.PerformCertificateReregistration, EventCode.CertificateSuccessfullyReregistered, $"Пользователь: userId = {userId}.{(string.IsNullOrEmpty(certSerialNumber) ? string.Empty : " Предыдущий серийный номер сертификата: " + certSerialNumber)}"), default);

                        
                        try
                        {
                            // The kiosk switches to the imported certificate first. The password
                            // reset and the new-kiosk event follow inside the same try, so an
                            // SqliteCryptoExeption from any of them skips the remaining steps
                            // there.
                            _certificateAccessor.NewCertificateImported(cert);  //указвает что сертификат уже зарегистрирован в системе
                            _dbCryptoService.ResetDbPassword();

                            // Published only when the kiosk id changed. The current id is passed
                            // first and the requested id second.
                            if (oldTerminalId != currentKioskid)
                            {
                                await Mediator.Publish(new AfterNewKioskRegistrationEvent(currentKioskid, oldTerminalId), default);
                            }
                        }
                        catch (SqliteCryptoExeption ex)
                        {
                            Logger.Error(ex, ex.Message);
                            await _eventLogService.AddToEventLogAsync(EventSource.GenereationCertificateHandler, EventCode.UnabletoCreateTablesForInkasatorAccessToDb, "БД будет пересоздана.", default);
                            // After the failure is logged and written to the event log, the
                            // database is recreated with false. Re-registration then goes on to
                            // key generation instead of stopping.
                            _dbService.Recreate(false);
                        }

                        try
                        {
                            // Old payment signing keys are cleared before new ones are generated
                            // for the imported certificate. A failure here marks the command as
                            // failed, so the server is told; the restart still follows, and the
                            // start generates the missing keys.
                            _certificateManager.ClearSignKeys();
                            _certificateManager.GenerateNewKeys(cert, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Помилка під час генерації ключів підпису платежів.\n" + ex.Message);
                            command.ExecutedSuccess = false;
                            command.ErrorMessage = "Помилка під час генерації ключів підпису платежів. " + ex.Message;
                        }

                        LogEndCommand("Перерегистрация в системе закончена");
                        // The result is sent with the replaced certificate, and before the
                        // restart, which is the last step.
                        await SendCommandResultSafe(command, oldCertificate, cancellationToken);
                        ApplicationController.Restart();
                    }
                    else
                    {
                        Logger.LogWarning("Перерегистрация невозможна. Сертификат не получен.");
                        await SendCommandResult(command, false, "Перерегистрация невозможна. Сертификат не получен.", default);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // The result carries the exception message and uses the handler's cancellation
                // token, unlike the sends inside the try.
                await SendCommandResult(command, false, ex.Message, cancellationToken);
            }

            return Unit.Value;
        }

    }
}
