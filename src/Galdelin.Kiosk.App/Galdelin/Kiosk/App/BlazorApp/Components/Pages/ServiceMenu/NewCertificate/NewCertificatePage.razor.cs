/*
 * Drives the service-menu re-registration screen. On init it sends unauthorised users back to
 * sign-in and prefills the current certificate serial and terminal id into the bound inputs.
 * Pressing Next runs the whole re-registration on a background task. That task takes the
 * encashment lock without waiting, checks the cassette through MediatR, then sends a locally
 * generated CSR with the entered credentials to the certificates API. A returned certificate is
 * joined with the CSR key and imported, followed by a database password reset, an event-log entry,
 * sign-key regeneration and a restart. Failures land in ErrorMessage, and the button is re-enabled
 * and the UI refreshed afterwards.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.NewCertificate
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;

    using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
    using Galdelin.Kiosk.Data.Repository.DbServices;
    using Galdelin.Kiosk.Processing.Certificates.Common.Helpers;
    using Galdelin.Kiosk.Utilities;
    using Data = Galdelin.Kiosk.Data;

    using global::Interfaces.Certificates;

    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Logging;

    [Layout(typeof(Layout.ServiceMenuLayout))]
    [Route("/ServiceMenu/NewCertificate")]
    public partial class NewCertificatePage : Base.ServiceMenuBase
    {
        /// <summary>
        /// Written from the background task and rendered on the refresh that the task requests when
        /// it finishes.
        /// </summary>
        public string ErrorMessage { get; set; }

        [Inject]
        public ICertificateAccessor CertificateAccessor { get; set; }

        [Inject]
        public ICertificateManager CertificateManager { get; set; }

        [Inject]
        public ICertificateImporter CertificateImporter { get; set; }

        [Inject]
        public Galdelin.Kiosk.Integration.Api.ICertificatesApiClient CertificatesApiClient { get; set; }

        [Inject]
        public IDbCryptoService DbCryptoService { get; set; }

        [Inject]
        public global::Interfaces.IEncashmentManager EncashmentManager { get; set; }

        /// <summary>
        /// Null when the accessor holds no certificate; OnInitialized then prefills an empty
        /// serial.
        /// </summary>
        protected X509Certificate2 Certificate => this.CertificateAccessor.Certificate;

        public string Password { get; set; }

        public string KioskId { get; set; }

        public string CertSerialNumber { get; set; }

        protected bool NextButtonEnabled { get; set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Set before the authorisation check, so it is on even when redirecting; Dispose turns
            // it off again.
            this.PaymentsReceiver.ServiceMenuActive = true;

            if (!this.IsAuthorized)
            {
                this.UIManager.LoadServiceMenuAuthorizationPage();
                return;
            }

            // With an empty serial, the re-registration log text leaves out the previous-serial
            // clause.
            this.CertSerialNumber = this.Certificate?.SerialNumber ?? string.Empty;
            // A null terminal id interpolates to an empty string, which Convert.ToInt32 in
            // OnNextAsync rejects with an error shown to the user.
            this.KioskId = $"{this.TerminalIdAccessor.TerminalId}";
        }

        public override void Dispose()
        {
            base.Dispose();
            this.PaymentsReceiver.ServiceMenuActive = false;
        }

        protected override async Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();
            await this.InputMediator.Input.SetIsActive(true);
        }

        private async Task SelectInputAsync(BaseInput args)
        {
            await args.ActivateInput(this.InputMediator);
        }

        public async Task OnNextAsync()
        {
            // Repeated presses return here while a run is in progress.
            if (this.NextButtonDisabled)
            {
                return;
            }

            // Set before the task starts, so a second click arriving before the task runs is
            // already blocked.
            this.NextButtonDisabled = true;

            // Not awaited, so the click handler returns at once; every exception is caught inside
            // the task.
            _ = Task.Run(async () =>
            {
                try
                {
                    // A zero timeout makes this fail immediately instead of waiting out an
                    // encashment; the lock is held until the restart call or the end of the block.
                    using (var exclusive = await this.EncashmentManager.TryAcquireExclusiveAsync(TimeSpan.FromSeconds(0)))
                    {
                        if (exclusive == null)
                        {
                            throw new InvalidOperationException("Перереєстрація неможлива. Виконується інкасація.");
                        }

                        bool isOk = await this.Mediator.Send(new Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments.EnsureCassetteReadyForReRegistrationRequest(this.UserId));
                        if (!isOk)
                        {
                            throw new InvalidOperationException("Перереєстрація неможлива. Касета не готова.");
                        }

                        // -1 when no terminal id is known, so any entered id counts as a change
                        // and raises the registration event.
                        var currentKioskId = this.TerminalIdAccessor.TerminalId ?? -1;
                        // The masks allow ten digits, but values above 2147483647 (for example
                        // 9999999999) throw an overflow that ends up in ErrorMessage.
                        var kioskId = Convert.ToInt32(this.KioskId);
                        var windowsSerial = OsHelper.GetSystemSerial();
                        // The CSR's key pair stays local and is attached to the returned
                        // certificate before import.
                        var csr = CertificateSigningRequestHelper.GenerateCSR(kioskId);

                        var args = new Garvifen.BusinessObjects.Certificates.CertificateGenerationArgs
                        {
                            KioskID = kioskId,
                            Login = this.UserLogin,
                            Password = this.Password,
                            CertificateSerial = this.CertSerialNumber,
                            WindowsSerial = windowsSerial,
                            CsrPem = csr.CsrPem
                        };

                        var importCert = await this.CertificatesApiClient.GenerateAsync(args);
                        if (importCert != null)
                        {
                            // The certificate returned by the server is combined with the CSR key,
                            // then imported under the terminal number as typed.
                            var newCert = this.CertificateImporter.Import(CertificateSigningRequestHelper.AddPrivateKeyToCertificate(importCert, kioskId.ToString(), csr), this.KioskId);

                            // With an empty previous serial the text is only the user part, for
                            // example "Користувач: admin (Admin).".
                            string log = $"Користувач: {this.UserLogin} ({this.UserName}).{(string.IsNullOrEmpty(args.CertificateSerial) ? string.Empty : " Серійний номер попереднього сертифіката: " + args.CertificateSerial)}";
                            this.Logger.LogInformation(log);

                            this.Logger.LogInformation("Імпорт сертифіката...");
                            this.CertificateAccessor.NewCertificateImported(newCert);
                            this.Logger.LogInformation("Сертифікат імпортовано успішно.");

                            this.Logger.LogInformation("Встановлення нового пароля на БД...");
                            this.DbCryptoService.ResetDbPassword();
                            this.Logger.LogInformation("Пароль на бд встановлено.");

                            // Stores the same user and serial text in the kiosk event log.
                            await this.Mediator.Send(new Data.Handlers.Requests.Kiosks.AddEventLog(Data.Enums.EventSource.ServiceMenu, Data.Enums.EventCode.CertificateRegistrationInSM, log));

                            this.Logger.LogInformation("Очистка ключів підпису.");
                            // Old keys are cleared first, so only keys made from the new
                            // certificate remain.
                            this.CertificateManager.ClearSignKeys();
                            this.Logger.LogInformation("Очистка ключів підпису завершена.");

                            this.Logger.LogInformation("Генерація нових ключів підпису.");
                            this.CertificateManager.GenerateNewKeys(newCert);
                            this.Logger.LogInformation("Генерація нових ключів підпису завершена.");

                            // For example, current 123 and entered 456 publishes the event with
                            // (123, 456); re-registering the same id publishes nothing.
                            if (kioskId != currentKioskId)
                            {
                                await this.Mediator.Publish(new Data.Handlers.Objects.Requests.Events.AfterNewKioskRegistrationEvent(currentKioskId, kioskId));
                            }

                            this.Logger.LogInformation("Перезапуск ПЗ...");
                            ApplicationController.Restart();
                        }
                        else
                        {
                            this.ErrorMessage = "Сертифікат не отримано з серверу";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception text, such as the encashment or cassette message above, is
                    // what the user sees.
                    this.ErrorMessage = ex.Message;
                    this.Logger.LogError(ex, ex.Message);
                }

                // Reached on failure, on a null certificate, or if the restart call returns.
                this.NextButtonDisabled = false;
                // The task runs off the UI thread, so the refresh is marshalled back through
                // InvokeOnUiAsync.
                await this.InvokeOnUiAsync(this.StateHasChangedSafe);
            });
        }

        public async Task OnBackAsync()
        {
            if (this.IsAuthorized)
            {
                this.UIManager.LoadServiceMenuMainPage();
                // Keeps the service-menu context when returning to the main menu; on the sign-in
                // path Unloaded clears it.
                this.ClearContext = false;
            }
            else
            {
                this.UIManager.LoadServiceMenuAuthorizationPage();
            }
        }

        public override void Unloaded()
        {
            if (this.ClearContext)
            {
                this.ServiceMenuContext.Clear();
            }

            base.Unloaded();
        }
    }
}
