/*
 * Runs connection diagnostics from the service menu and streams their output into a read-only
 * console text area. The test button asks the ping service for a yes/no answer. Ping and
 * traceroute run the operating system's own commands against the host of the configured kiosk API
 * address and print each output line as it arrives. All three buttons are disabled together for
 * the length of any one operation. Console and button changes are queued onto the UI context, and
 * on first render the console shows the manager's current connection state.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SettingsConfig;
using System;
using System.Runtime.InteropServices;
using SettingsManager = SettingsConfig.SettingsManager;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    public partial class NetworkCheck
    {
        #region Inject
        [Inject]
        public INetworkDeviceManager NetworkDeviceManager { get; set; }

        [Inject]
        public ILogger<NetworkCheck> Logger { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        [Inject]
        public IPingService PingService { get; set; }
        #endregion

        #region Properties

        public Settings Settings => SettingsManager.Settings;
        /// <summary>
        /// The configured URL is used only if it parses as absolute and its host is a recognised
        /// name or IP address; otherwise a fixed fallback address is used, so ping and traceroute
        /// always get a host. For example, "kiosk-api/v1" is not absolute and falls back.
        /// </summary>
        protected Uri KioskApiURL => Uri.TryCreate(Settings.NetworkSettings.KioskApiURL, UriKind.Absolute, out var url)
            && Uri.CheckHostName(url.Host) != UriHostNameType.Unknown
            ? url : new Uri("https://www.x.com");

        protected string ConsoleConnection { get; private set; } = string.Empty;

        protected bool TestConnectionDisabled { get; set; }
        protected bool PingDisabled { get; set; }
        protected bool TracertDisabled { get; set; }
        #endregion

        protected override async Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();
            // A null manager counts as disconnected.
            UpdateConnectionStatus(NetworkDeviceManager?.IsConnected == true);
        }

        private async Task OnPingClickAsync()
        {
            try
            {
                UpdateDisabledStates(true);
                // Clears the console before the command output starts streaming in.
                PrintConnectionConsole(string.Empty);

                // Windows ping takes -n for the echo count and other platforms take -c, so either
                // way 10 echo requests are sent; each output line is passed to
                // PrintLineConnectionConsole.
                await CmdCommand.RunCmdCommandAsync($"ping {(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "-n" : "-c")} 10 {KioskApiURL.Host}",
                    str => PrintLineConnectionConsole(str));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
            finally
            {
                UpdateDisabledStates(false);
            }
        }

        private async Task OnTestConnectionClickAsync()
        {
            UpdateDisabledStates(true);
            PrintConnectionConsole("Перевірка з'єднання ...\nАктивний адаптер: " + NetworkDeviceManager?.CurrentInterface?.Name);
            // The ping service alone decides the outcome, and UpdateConnectionStatus then replaces
            // the console text with the result.
            bool isSuccess = await PingService.PingAsync(default);
            UpdateConnectionStatus(isSuccess);
            UpdateDisabledStates(false);
        }

        private async Task OnTracertClickAsync()
        {
            try
            {
                UpdateDisabledStates(true);
                PrintConnectionConsole(string.Empty);

                // The Windows command is tracert and elsewhere it is traceroute; only the host is
                // passed, without scheme or path.
                await CmdCommand.RunCmdCommandAsync($"{(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "tracert" : "traceroute")} {KioskApiURL.Host}",
                    str => PrintLineConnectionConsole(str));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
            finally
            {
                UpdateDisabledStates(false);
            }
        }

        /// <summary>
        /// All three buttons toggle together, so only one diagnostic writes to the shared console
        /// at a time.
        /// </summary>
        private void UpdateDisabledStates(bool isDesabled)
        {
            TestConnectionDisabled = isDesabled;
            PingDisabled = isDesabled;
            TracertDisabled = isDesabled;

            _ = InvokeOnUiAsync(StateHasChangedSafe);
        }

        private void UpdateConnectionStatus (bool status)
        {
            // Replaces the console with the connected or disconnected line plus the active adapter
            // name, which is blank when no interface is current.
            PrintConnectionConsole($"З'єднання {(status ? "наявне" : "відсутнє")}\nАктивний адаптер: {NetworkDeviceManager?.CurrentInterface?.Name} \n");
        }

        private void PrintLineConnectionConsole(string text)
        {
            // Appends the line and a newline to ConsoleConnection, then passes the accumulated
            // text on so the re-render and scroll also happen.
            PrintConnectionConsole(ConsoleConnection += text + Environment.NewLine);
        }

        /// <summary>
        /// Replaces the whole console text, then queues the re-render and the scrollToBottom call
        /// as separate UI invocations.
        /// </summary>
        private void PrintConnectionConsole(string text)
        {
            ConsoleConnection = text;

            _ = InvokeOnUiAsync(StateHasChangedSafe);

            _ = InvokeOnUiAsync(async () =>
            {
                await InvokeJSVoidSafeAsync("scrollToBottom", _cliRef);
            });
        }

        private ElementReference _cliRef;
    }
}
