/*
 * Service-menu screen that re-registers the kiosk's client certificate. On creation it prefills
 * the operator login, the current terminal id and the current certificate serial, and attaches the
 * on-screen keyboard to the login field. OnNextClick builds a signing request for the entered
 * kiosk id and sends it with the credentials to the certificates API. It then imports the returned
 * certificate with its private key, logs an event, resets the database password and signing keys,
 * and calls ApplicationController.Restart. Any failure is shown through CertErrorMessage instead
 * of leaving the screen. Dispose clears the shared service-menu context once navigation leaves the
 * service-menu pages.
 */
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.Certificates.Common.Helpers;
using Galdelin.Kiosk.Utilities;
using DotNetify;
using MediatR;
using Garvifen.BusinessObjects.Certificates;
using System.Security.Cryptography.X509Certificates;
using Interfaces.Certificates;
using Interfaces.UI;

namespace Galdelin.Kiosk.App.ViewModels;

[PublicAPI]
[Timeoutable(300)]
public class GenerateNewCertificateVM : ReactiveVM
{
    #region Fields

    private readonly IRouterContext _router;
    private readonly IServiceMenuContext _serviceMenuContext;
    private readonly IKeyboardContext _keyboardContext;
    private readonly ICertificateAccessor _certificateAccessor;
    private readonly ICertificateImporter _certificateImporter;
    private readonly ICertificatesApiClient _certificatesApiClient;
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly ICertificateManager _certificateManager;
    private readonly IDbCryptoService _dbCryptoService;
    private readonly IMediator _mediator;
    private readonly IUIManager _uiManager;

    #endregion

    #region Properties

    public ReactiveProperty<String> UserLoginName { get; }
    public ReactiveProperty<Int32> UserId { get; }
    public IUserInput UserLogin { get; }
    public IUserInput UserPassword { get; }
    public IUserInput KioskId { get; }
    public IUserInput CertNum { get; }
    /// <summary>
    /// Starts empty and is pushed the error text when issuance returns nothing or any step of
    /// OnNextClick throws.
    /// </summary>
    public ReactiveProperty<String> CertErrorMessage { get; } = new(String.Empty);

    #endregion

    #region Constructor

    public GenerateNewCertificateVM(IServiceMenuContext serviceMenuContext,
        Controls.Inputs.IInputFactory inputFactory,
        IRouterContext router,
        IKeyboardContext keyboardContext,
        ICertificatesApiClient certificatesApiClient,
        ICertificateAccessor certificateAccessor,
        ICertificateImporter certificateImporter,
        ITerminalIdAccessor terminalIdAccessor,
        IMediator mediator,
        ICertificateManager certificateManager,
        IDbCryptoService dbCryptoService,
        IUIManager uiManager)
    {
        _router = router;
        _serviceMenuContext = serviceMenuContext;
        _keyboardContext = keyboardContext;

        _certificatesApiClient = certificatesApiClient;
        _certificateAccessor = certificateAccessor;
        _certificateImporter = certificateImporter;
        _terminalIdAccessor = terminalIdAccessor;

        _mediator = mediator;

        // Props
        UserLoginName = serviceMenuContext.UserLogin.ToReactiveProperty();
        UserId = serviceMenuContext.UserId.ToReactiveProperty();

        // All four inputs accept any text, so none is validated on entry; a non-numeric kiosk id
        // only fails at Convert.ToInt32 in OnNextClick, and the catch there shows the exception
        // message.
        UserLogin = inputFactory.Regex(regex: ".*",
            validationRegex: ".*",
            mask: ".*",
            pattern: String.Empty);

        UserPassword = inputFactory.Regex(regex: ".*",
            validationRegex: ".*",
            mask: ".*",
            pattern: String.Empty);

        KioskId = inputFactory.Regex(regex: ".*",
            validationRegex: ".*",
            mask: ".*",
            pattern: String.Empty);

        CertNum = inputFactory.Regex(regex: ".*",
            validationRegex: ".*",
            mask: ".*",
            pattern: String.Empty);

        _certificateManager = certificateManager;
        _dbCryptoService = dbCryptoService;
        _uiManager = uiManager;
    }

    #endregion

    #region Methods

    public override async Task OnCreatedAsync()
    {
        var certificate = _certificateAccessor.Certificate;

        if (certificate != null)
        {
            // CertNum is assigned again below, so after creation it holds the current serial, or
            // null when no certificate is loaded.
            CertNum.Content = certificate.SerialNumber;
        }

        UserLogin.Content = UserLoginName.Value.ToString();

        // With no terminal id the field stays empty and the operator must type one before pressing
        // Next.
        if (_terminalIdAccessor.TerminalId != null)
        {
            KioskId.Content = _terminalIdAccessor.TerminalId.ToString();
        }

        CertNum.Content = _certificateAccessor.Certificate?.SerialNumber;

        // Focuses the keyboard on the login field so typing starts there without a tap.
        OnLoginInputClick();

        await base.OnCreatedAsync();
    }

    public void OnBackClick()
    {
        _router.NavigateBack(forward: true);
    }

    public async Task OnNextClick()
    {
        try
        {
            // Parsed from what the operator typed, not from the stored terminal id, so a different
            // number re-registers the kiosk under that id.
            var kioskId = Convert.ToInt32(KioskId.Content);
            var windowsSerial = OsHelper.GetSystemSerial();

            // The same csr object is passed again when the private key is added to the issued
            // certificate, so the pair must come from this one call.
            var csr = CertificateSigningRequestHelper.GenerateCSR(kioskId);

            var args = new CertificateGenerationArgs
            {
                KioskID = kioskId,
                Login = UserLogin.Content,
                Password = UserPassword.Content,
                CertificateSerial = CertNum.Content,
                WindowsSerial = windowsSerial,
                CsrPem = csr.CsrPem
            };

            // Sent before the certificate request, so it runs even when issuance later fails or
            // returns nothing.
            var businessUpdateSuccess = await _mediator.Send(new EnsureCassetteReadyForReRegistrationRequest((int)UserId.Value));
            // -1 marks "no current id", so a first registration always counts as a change. For
            // example, TerminalId null and entered 42 publishes the event with (-1, 42).
            var currentKioskId = _terminalIdAccessor.TerminalId ?? -1;

            // A null result takes the else branch and shows a message; exceptions from the call go
            // to the catch.
            var certificateBytes = await _certificatesApiClient.GenerateAsync(args);

            if (certificateBytes != null)
            {
                var newCert = _certificateImporter.Import(
                    CertificateSigningRequestHelper.AddPrivateKeyToCertificate(certificateBytes, kioskId.ToString(), csr),
                    KioskId.Content.ToString());

                var userLogin = _serviceMenuContext.UserLogin.ToReactiveProperty().Value;
                var userName = _serviceMenuContext.UserName.ToReactiveProperty().Value;
                var certificateSerial = args.CertificateSerial;
                // The event text names the operator by login and name, and adds the previous
                // serial only when the CertNum field was not empty.
                var eventLogString = $"Користувач: {userLogin} ({userName}).";
                eventLogString += String.IsNullOrEmpty(certificateSerial)
                    ? String.Empty : $" Серійний номер попереднього сертифіката: {certificateSerial}";

                await _mediator.Send(new AddEventLog(EventSource.Administration, EventCode.ClientCertificateWasCreated, eventLogString));

                // These steps run only after a successful import, because an exception anywhere
                // above jumps to the catch; in that case the old certificate and keys stay in
                // place.
                _certificateAccessor.NewCertificateImported(newCert);

                _dbCryptoService.ResetDbPassword();
                // The old signing keys are cleared before new ones are generated from the freshly
                // imported certificate.
                _certificateManager.ClearSignKeys();
                _certificateManager.GenerateNewKeys(newCert);

                // Publishes the registration-change event only when the entered id differs from
                // the id the kiosk had before.
                if (kioskId != currentKioskId)
                {
                    await _mediator.Publish(new AfterNewKioskRegistrationEvent(currentKioskId, kioskId));
                }

                // Runs last, after every update to certificates, keys and the event log has been
                // made.
                ApplicationController.Restart();
            }
            else
            {
                CertErrorMessage.OnNext("Сертифікат не отримано з серверу");
            }
        }
        catch (Exception ex)
        {
            // Any exception, including a failed parse of the kiosk id, is reported by its message
            // text alone.
            CertErrorMessage.OnNext(ex.Message);
        }
    }

    /// <summary>
    /// Each input-click handler points the shared keyboard context at its own field, so keystrokes
    /// go to the field the operator tapped.
    /// </summary>
    public void OnLoginInputClick()
    {
        _keyboardContext.Attach(UserLogin);
    }

    public void OnPasswordInputClick()
    {
        _keyboardContext.Attach(UserPassword);
    }

    public void OnKioskIdInputClick()
    {
        _keyboardContext.Attach(KioskId);
    }

    public void OnCertNumInputClick()
    {
        _keyboardContext.Attach(CertNum);
    }

    public override void Dispose()
    {
        // While navigation stays under "/service-menu", the operator's context is kept for the
        // next menu page; otherwise it is cleared.
        if (!_uiManager.CurrentPageStr.StartsWith("/service-menu"))
        {
            _serviceMenuContext.Clear();
        }

        base.Dispose();
    }

    #endregion
}
