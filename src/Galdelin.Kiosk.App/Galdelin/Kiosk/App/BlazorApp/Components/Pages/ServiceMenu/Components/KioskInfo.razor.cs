/*
 * Gathers the terminal's identity, software version and device health and exposes them as plain
 * strings for the markup, with error flags that switch the markup to its error styling.
 * OnInitialized fills the terminal id, address, entry assembly version, bill acceptor, printer and
 * network interface at once. Each value falls back to the shared placeholder text when its source
 * is absent or closed. The watchdog version is fetched afterwards on a background task, only in
 * the full view, and the component re-renders once it arrives.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.Watchdog;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Interfaces;
using Interfaces.Certificates;
using Microsoft.AspNetCore.Components;
using SettingsConfig;
using System.Reflection;
using SettingsManager = SettingsConfig.SettingsManager;
using ValidatorState = Interfaces.CashValidator.Enums.ValidatorState;
using PrinterState = Interfaces.Printers.Enum.PrinterState;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    public partial class KioskInfo : BaseComponent
    {
        [Inject]
        public ITerminalIdAccessor TerminalIdAccessor { get; set; }

        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; }

        [Inject]
        public INetworkDeviceManager NetworkDeviceManager { get; set; }

        [Inject]
        public IRemoteController RemoteController { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        [Inject]
        public IWatchdogService WatchdogService { get; set; }


        /// <summary>
        /// When true, the markup hides the watchdog, bill acceptor, printer and network rows and
        /// OnInitializedAsync skips the watchdog query, although OnInitialized still reads the
        /// devices.
        /// </summary>
        [Parameter]
        public bool IsShortInfo { get; set; }
        public Settings Settings => SettingsManager.Settings;

        public string TerinalId { get; set; }
        public string TerminalAddress { get; set; }
        public string SoftwareVersion { get; set; }
        public string WatchdogSoftwareVersion { get; set; }
        public bool WatchdogNotFound { get; set; }

        #region KioskDiagnostic
        /// <summary>
        /// A validator whose CurrentState is in this set is labelled with the error text; any other
        /// state gets the OK label.
        /// </summary>
        protected HashSet<ValidatorState> ErrorStatuses = new HashSet<ValidatorState>
        {
            ValidatorState.CashBoxError,
            ValidatorState.NOTE_REJECTING,
            ValidatorState.NOTE_PAUSE,
            ValidatorState.DEVICE_RESETTED,
        };

        /// <summary>
        /// Starts true, so when the validator is missing or closed the placeholder is styled as an
        /// error; only an open device can clear the flag, and IsPrinterError works the same way.
        /// </summary>
        public bool IsValidatorError { get; set; } = true;
        public string Validator { get; set; }
        public bool IsPrinterError { get; set; } = true;
        public string Printer { get; set; }
        public string ConnectiomStatus { get; set; }
        #endregion

        protected override void OnInitialized()
        {
            base.OnInitialized();

            var none = "Невідомо";
            // A null TerminalId yields a null string through the ?. operator, which is handed to
            // GetValueOrDefault together with the placeholder.
            TerinalId = ValueOrDefault.GetValueOrDefault(TerminalIdAccessor.TerminalId?.ToString(), none);
            TerminalAddress = KioskPropertyProvider.GetString(KioskPropertyKeys.KioskAddress1, none);

            // Taken from the entry assembly, which is the running application rather than this
            // component's own library.
            SoftwareVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            // Stays the placeholder until the background query in OnInitializedAsync replaces it.
            WatchdogSoftwareVersion = none;

            #region KioskDiagnostic
            Validator = none;
            // The comparison with true treats a null Validator like a closed one, leaving the
            // placeholder text and the error flag in place.
            if (PaymentsReceiver.Validator?.IsOpen == true)
            {
                IsValidatorError = ErrorStatuses.Contains(PaymentsReceiver.Validator.CurrentState);
                Validator = IsValidatorError ? "Помилка" : "ОК";
            }

            Printer = none;
            var defaultPrinter = PaymentsReceiver.DefaultPrinter;
            if (defaultPrinter is not null && defaultPrinter.IsOpen)
            {
                IsPrinterError = defaultPrinter.PrinterState != PrinterState.WORKING;
                // On failure the printer's own state description is shown instead of a generic
                // error word.
                Printer = IsPrinterError ? defaultPrinter.PrinterStateDesc : "ОК";
            }

            ConnectiomStatus = NetworkDeviceManager.CurrentInterface?.Info ?? none;
            #endregion
        }

        protected override async Task OnInitializedAsync()
        {
            if (!IsShortInfo)
            {
                // Not awaited, so initialization and the first render are not held up by the
                // watchdog query. Token is passed to both the task and the query. Because the
                // result is written from a background thread, the re-render goes through
                // StateHasChangedOnUi.
                _ = Task.Run(async () =>
                {
                    WatchdogSoftwareVersion = await WatchdogService.GetVersionAsync(Token);
                    // A null version is shown as not installed, and WatchdogNotFound turns on the
                    // error styling for that row.
                    if (WatchdogSoftwareVersion is null)
                    {
                        WatchdogSoftwareVersion = "Не інстальовано";
                        WatchdogNotFound = true;
                    }
                    await StateHasChangedOnUi();

                }, Token);
            }

            await base.OnInitializedAsync();
        }
    }
}
