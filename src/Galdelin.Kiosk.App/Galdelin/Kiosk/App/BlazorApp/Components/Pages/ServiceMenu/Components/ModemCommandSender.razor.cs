/*
 * Sends one AT command, picked from those listed in the network settings, to the first modem known
 * to the network device manager, and echoes progress and the reply into a read-only text area. The
 * click handler works on a background task. Every change to the shown text or button state
 * therefore goes through helpers that queue the re-render onto the UI context. The
 * ATCommandDisablad flag is set before sending and cleared in a finally block, keeping the send
 * button disabled while a command is in flight.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Garvifen.BusinessObjects.ATCommands;
using SettingsConfig;
using SettingsConfig.Sections;
using SettingsManager = SettingsConfig.SettingsManager;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    public partial class ModemCommandSender : BaseComponent
    {
        #region Inject
        [Inject]
        public SettingsManager SettingsManager { get; set; }

        [Inject]
        public INetworkDeviceManager NetworkDeviceManager { get; set; }
        #endregion

        #region Properties
        public Settings Settings => SettingsManager.Settings;
        public NetworkSettings NetworkSettings => Settings.NetworkSettings;
        #endregion

        #region ATCommand
        /// <summary>
        /// Filled by LoadData from settings, and left as an empty list when no commands are
        /// configured.
        /// </summary>
        public List<SelectItem<ATCommandData>> ATCommands { get; set; } = new();
        public ATCommandData SelectedATCommand { get; set; }
        public bool HasSelectedATCommand => SelectedATCommand is not null;
        /// <summary>
        /// The button is disabled when nothing is selected and also while a send is running.
        /// </summary>
        public bool ATCommandBtbDisablad => !HasSelectedATCommand || ATCommandDisablad;
        protected bool ATCommandDisablad { get; set; }

        public string ATCommandCli { get; protected set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            LoadData();
        }

        public void LoadData()
        {
            // ToSelectItems labels each entry by CommandName, and a null setting becomes an empty
            // list so the select box always has a list to bind to.
            ATCommands = NetworkSettings.ATCommands?.ToSelectItems(t => t.CommandName) ?? new();
        }

        /// <summary>
        /// Returns at once: the modem round trip runs on a task that is started but not awaited, so
        /// the click does not block the UI.
        /// </summary>
        private async Task OnSendAtCommandClick()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    if (ATCommandDisablad)
                    {
                        return;
                    }

                    SetATCommandDisablad(true);

                    if (!HasSelectedATCommand)
                    {
                        // Passing false resets the text area to just this message instead of
                        // appending to it.
                        PrintATCommandCli("Не обрано AT команду для відправки. " + Environment.NewLine, false);
                        return;
                    }

                    // Copies the selection so that changing the select box during the send cannot
                    // alter the command being logged and sent.
                    ATCommandData conmmand = SelectedATCommand;

                    // Only the first modem is used, and a null Modems collection is treated like
                    // an empty one.
                    IModemNetworkDevice modemNetworkDevice = NetworkDeviceManager.Modems?.FirstOrDefault();
                    if (modemNetworkDevice is null)
                    {
                        PrintATCommandCli("Не знайдено модем для відправки команди. " + Environment.NewLine, true);
                        return;
                    }

                    // The send runs inside the delegate given to SafeRunCommandAsync, which
                    // receives the device as md.
                    await modemNetworkDevice.SafeRunCommandAsync(async (md) =>
                    {
                        string textMessage = $"Відправка {conmmand}.";
                        Logger.LogInformation(textMessage);
                        PrintATCommandCli(textMessage + Environment.NewLine, true);

                        (bool isSuccess, string respMessage) = await md.SendCommandAsync(conmmand, Token);

                        // The outcome only changes the log wording; the reply text is printed to
                        // the text area in both cases.
                        if (isSuccess)
                        {
                            Logger.LogInformation("Відправка АТ команда виконана успішно результат: " + respMessage + ".");
                        }
                        else
                        {
                            Logger.LogInformation("Відправка АТ команда НЕ виконана, результат: " + respMessage + ".");
                        }

                        PrintATCommandCli("Результат: " + respMessage + Environment.NewLine, true);
                    });
                }
                catch (Exception ex)
                {
                    // Failures are logged only, so nothing is added to the text area for them.
                    Logger.LogError(ex, ex.Message);
                }
                finally
                {
                    // Runs on every exit path, including the early returns above, so the button is
                    // always re-enabled.
                    SetATCommandDisablad(false);
                }
            });
        }

        /// <summary>
        /// Appends by default, while false replaces the whole text. It then queues two separate UI
        /// invocations: a re-render, and a call to the scrollToBottom script on the text area so
        /// the newest line stays visible.
        /// </summary>
        private void PrintATCommandCli(string text, bool appendLine = true)
        {
            if (appendLine)
            {
                ATCommandCli += text;
            }
            else
            {
                ATCommandCli = text;
            }

            _ = InvokeOnUiAsync(StateHasChangedSafe);

            _ = InvokeOnUiAsync(async () =>
            {
                await InvokeJSVoidSafeAsync("scrollToBottom", _aTCommandCliRef);
            });
        }

        private void SetATCommandDisablad(bool disabled)
        {
            // Skips a re-render when the flag already holds the requested value.
            if (ATCommandDisablad == disabled)
            {
                return;
            }

            ATCommandDisablad = disabled;
            _ = InvokeOnUiAsync(StateHasChangedSafe);
        }

        private ElementReference _aTCommandCliRef;
        #endregion
    }
}
