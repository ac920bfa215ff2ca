/*
 * Renders the card-terminal panel and runs terminal operations away from the UI thread.
 * UpdateState probes the terminal on the thread pool, fills the model and status text, sets one
 * disabled flag per button, and then asks for a re-render on the UI thread. Each click handler
 * locks every button through AllDisabled, resolves a fresh manager, runs one device call, writes
 * the outcome into PosState, and unlocks. The two checkboxes write straight into the shared
 * DeviceSettings object. The flag and text properties are written from background threads and read
 * by BuildRenderTree, so a change shows only after a re-render is requested.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Interfaces.Device;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Models;
using Garvifen.BusinessObjects.Devices;
using Serilog;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Utilities.Common.DI;
using SettingsConfig;
using SettingsConfig.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;

public class PosDevice : BaseComponent
{
    [Inject]
    public SettingsManager SettingsManager { get; set; }
    
    [Inject]
    public Galdelin.Kiosk.Common.Interfaces.Theme.IPageThemeService PageThemeService { get; set; }

    /// <summary>
    /// Read through SettingsManager on every access, so DeviceSettings always points at the
    /// manager's current settings object, which the checkboxes mutate in place.
    /// </summary>
    public Settings Settings => SettingsManager.Settings;

    public DeviceSettings DeviceSettings => Settings.DeviceSettings;
        
    public bool UpdatePosDisabled { get; private set; }

    public bool DeactivateDisabled { get; private set; }
    
    public bool ActivateDisabled { get; private set; }
    
    public bool SearchDisabled { get; private set; }
        
    public bool TestDisabled { get; private set; }
        
    public bool SettlementDisabled { get; private set; }
        
    /// <summary>
    /// Global lock raised by every click handler for the length of its operation; it sits on top of
    /// the per-button flags that UpdateState sets.
    /// </summary>
    public bool AllDisabled { get; private set; }

    /// <summary>
    /// A button is disabled if its own flag or the global lock is set; for example, with
    /// SettlementDisabled false and AllDisabled true, the result is true.
    /// </summary>
    public bool GetDisabled(bool value) => value || AllDisabled;

    /// <summary>
    /// Both texts are null until the first probe finishes, so the info block starts out empty.
    /// </summary>
    public string PosModel { get; set; }

    public string PosState { get; set; }
    
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // UpdateState returns at once, so the first render uses the default false flags until the
        // probe completes and re-renders.
        UpdateState();
    }

    /// <summary>
    /// Fire-and-forget probe that recomputes status text and per-button flags from whether the
    /// terminal opens; the action handlers also call it to refresh the panel.
    /// </summary>
    protected void UpdateState()
    {
        Task.Run(() =>
        {
            // Быстро получаем информацию об устройстве без ожидания подключения
            bool isOpened;
            string model;
            // A new manager is resolved for each probe and disposed at the end of the block, so no
            // connection is held between calls.
            using (var posManager = DependencyManager.Resolve<IPosPaymentManager>())
            {
                // Используем Open(false) чтобы не блокировать UI ожиданием ответа от устройства
                isOpened = posManager.Open();
                // Model and serial are read only when the open succeeded; otherwise a fixed
                // placeholder is shown.
                model = isOpened ? posManager.GetModel() + " " + posManager.GetSerial() : "Невідомо";
            }

            try
            {
                PosState = isOpened ? "ОК" : "Не знайдено";
                PosModel = model;

                // Test, activation, deactivation and settlement all require an opened terminal.
                TestDisabled = !isOpened;
                // Search is offered only while the terminal is not found, and for TCP/IP only once
                // both address and port are set. Example: not opened, PosType TcpIp, IP set, port
                // empty gives disabled; the same case with any other PosType gives enabled.
                SearchDisabled = isOpened || (DeviceSettings.PosType == ConnectionType.TcpIp.ToString() &&
                                              (string.IsNullOrEmpty(DeviceSettings.PosIpAddress) ||
                                               string.IsNullOrEmpty(DeviceSettings.PosIpPort)));
                ActivateDisabled = !isOpened;
                DeactivateDisabled = !isOpened;
                SettlementDisabled = !isOpened;
                // Firmware update is enabled only when PosType equals the SberPosF2F name and the
                // terminal opened; any other type keeps it disabled.
                UpdatePosDisabled = !(DeviceSettings.PosType == PaymentMethod.SberPosF2F.ToString() && isOpened);
            }
            catch (Exception e)
            {
                Logger.Error(e, e.Message); 
            }
            // This runs on a thread-pool thread, so the re-render is marshalled to the UI context.
            InvokeOnUiAsync(StateHasChangedSafe);
        });
    }

    private async Task OnUpdatePosClickAsync()
    {
        // Locking before starting the background work prevents a second click from launching
        // another device operation at the same time.
        SetAllDisabled(true);
            
        await Task.Run(() =>
        {
            try
            {
                using (var posManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    // The boolean from UpdateFirmware picks between two status messages; UpdateState
                    // then re-probes to refresh the model and flags.
                    PosState = posManager.UpdateFirmware() ? "POS Ok" : "POS команда не надіслана";
                    UpdateState();
                }
            }
            finally
            {
                SetAllDisabled(false);
            }
        });
    }

    private async Task OnDeactivateClickAsync()
    {
        // Same lock, run and unlock pattern as the other handlers; the status text reports whether
        // Deactivate returned true.
        SetAllDisabled(true);

        Task.Run(() =>
        {
            try
            {
                using (var posManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    // UpdateState is called after the device call so the button flags reflect the
                    // terminal's state after deactivation.
                    var result = posManager.Deactivate();
                    UpdateState();
                    PosState = result ? "Деактивація POS виконана" : "Виникла помилка. Детальніше див. логи";
                }
            }
            finally
            {
                SetAllDisabled(false);
            }
        });
    }
        
    private async Task OnActivateClickAsync()
    {
        SetAllDisabled(true);
            
        Task.Run(() =>
        {
            try
            {
                using (var posManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    // Mirrors deactivation: the result of Activate picks the message, and UpdateState
                    // re-probes to refresh the flags.
                    var result = posManager.Activate();
                    UpdateState();
                    PosState = result ? "Активація POS виконана" : "Виникла помилка. Детальніше див. логи";
                }
            }
            finally
            {
                SetAllDisabled(false);
            }
        });
    }

    private async Task OnSearchClickAsync()
    {
        SetAllDisabled(true);

        Task.Run(() =>
        {
            try
            {
                // Search uses a separate manager typed for POS terminals, not the payment manager.
                using (var posSearchManager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>())
                {
                    Logger.LogInformation("POS розпочинаємо пошук...");
                    var result = posSearchManager.Search();
                    // A re-probe is started only after a successful search; a failed search leaves
                    // the panel as it was.
                    if (result)
                    {
                        UpdateState();
                    }
                }
            }
            finally
            {
                // The finally block unlocks the buttons even if resolving or searching throws.
                SetAllDisabled(false);
            }
        });
    }


    private async Task OnTestClickAsync()
    {
        SetAllDisabled(true);
            
        Task.Run(() =>
        {
            try
            {
                using (var posManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    // CheckConnection gives only pass or fail, shown as one of two status texts; the
                    // flags are not recomputed.
                    PosState = posManager.CheckConnection() ? "POS Тест ОК" : "POS Тест не пройдено";
                }
            }
            finally
            {
                SetAllDisabled(false);
            }
        });
    }

    private async Task OnSettlementClickAsync()
    {
        SetAllDisabled(true);
        Task.Run(() => 
        {
            try
            {
                // Settlement goes through its own manager, whose result carries both a success flag
                // and an error message.
                using (var posManager = DependencyManager.Resolve<IPosSettlementManager>())
                {
                    var settlementResult = posManager.Settlement(null);
                    // On failure, the manager's ErrorMessage is shown inline after a fixed prefix.
                    PosState = settlementResult.Result ? "Звірка пройшла успішно" : $"Помилка: {settlementResult.ErrorMessage}";   
                }
            }
            finally
            {
                SetAllDisabled(false);
            }
        });
    }

    /// <summary>
    /// Assigns a display value and requests a UI-thread re-render so the change shows even when
    /// called off the UI thread.
    /// </summary>
    private void SetPosModel(string value)
    {
        PosModel = value;
        InvokeOnUiAsync(StateHasChangedSafe);
    }
    
    private void SetPosState(string value)
    {
        PosState = value;
        InvokeOnUiAsync(StateHasChangedSafe);
    }
    
    /// <summary>
    /// Requests a re-render after every change, because button Disabled parameters are computed
    /// only during BuildRenderTree.
    /// </summary>
    private void SetAllDisabled(bool value)
    {
        AllDisabled = value;
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    /// <summary>
    /// Hand-built render tree. Each sequence number is a fixed constant per call site so the diff
    /// can match frames across renders; keep them unique and unchanged when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "column pos-device");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pos-device-config");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "column pos-info");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "bold");
        builder.AddContent(8, PosModel);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddContent(10, "Статус: ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "bold");
        builder.AddContent(13, PosState);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "stack-panel-horizontal pos-config-block");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "check-item");
        builder.OpenElement(18, "div");
        builder.AddContent(19, "Автозвірка:");
        builder.CloseElement();
        builder.OpenComponent<CheckBox>(20);
        // Both checkboxes bind to DeviceSettings: the current value goes in as IsChecked, and the
        // callback writes the new value back into the shared settings object.
        builder.AddComponentParameter(21, "IsChecked", DeviceSettings.EnableAutoSettlement);
        builder.AddComponentParameter(22, "IsCheckedChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => { DeviceSettings.EnableAutoSettlement = value; }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "check-item");
        builder.OpenElement(25, "div");
        builder.AddContent(26, "Лог файл:");
        builder.CloseElement();
        builder.OpenComponent<CheckBox>(27);
        builder.AddComponentParameter(28, "IsChecked", DeviceSettings.EnablePosLogs);
        builder.AddComponentParameter(29, "IsCheckedChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => { DeviceSettings.EnablePosLogs = value; }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "pos-btns");

        // Each button's Disabled value is evaluated through GetDisabled at render time, so the
        // global lock and the button's own flag are combined on every re-render.
        builder.OpenComponent<Button>(32);
        builder.AddComponentParameter(33, "Text", "Звірка підсумків");
        builder.AddComponentParameter(34, "Disabled", GetDisabled(SettlementDisabled));
        builder.AddComponentParameter(35, "CssClass", "pos-btn");
        builder.AddComponentParameter(36, "OnClickAction", EventCallback.Factory.Create(this, OnSettlementClickAsync));
        builder.CloseComponent();

        builder.OpenComponent<Button>(37);
        builder.AddComponentParameter(38, "Text", "Тест");
        builder.AddComponentParameter(39, "Disabled", GetDisabled(TestDisabled));
        builder.AddComponentParameter(40, "CssClass", "pos-btn");
        builder.AddComponentParameter(41, "OnClickAction", EventCallback.Factory.Create(this, OnTestClickAsync));
        builder.CloseComponent();

        builder.OpenComponent<Button>(42);
        builder.AddComponentParameter(43, "Text", "Пошук");
        builder.AddComponentParameter(44, "Disabled", GetDisabled(SearchDisabled));
        builder.AddComponentParameter(45, "CssClass", "pos-btn");
        builder.AddComponentParameter(46, "OnClickAction", EventCallback.Factory.Create(this, OnSearchClickAsync));
        builder.CloseComponent();

        builder.OpenComponent<Button>(47);
        builder.AddComponentParameter(48, "Text", "Активація");
        builder.AddComponentParameter(49, "Disabled", GetDisabled(ActivateDisabled));
        builder.AddComponentParameter(50, "CssClass", "pos-btn");
        builder.AddComponentParameter(51, "OnClickAction", EventCallback.Factory.Create(this, OnActivateClickAsync));
        builder.CloseComponent();

        builder.OpenComponent<Button>(52);
        builder.AddComponentParameter(53, "Text", "Деактивація");
        builder.AddComponentParameter(54, "Disabled", GetDisabled(DeactivateDisabled));
        builder.AddComponentParameter(55, "CssClass", "pos-btn");
        builder.AddComponentParameter(56, "OnClickAction", EventCallback.Factory.Create(this, OnDeactivateClickAsync));
        builder.CloseComponent();

        builder.OpenComponent<Button>(57);
        builder.AddComponentParameter(58, "Text", "Оновити ПЗ POS");
        builder.AddComponentParameter(59, "Disabled", GetDisabled(UpdatePosDisabled));
        builder.AddComponentParameter(60, "CssClass", "pos-btn");
        builder.AddComponentParameter(61, "OnClickAction", EventCallback.Factory.Create(this, OnUpdatePosClickAsync));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
