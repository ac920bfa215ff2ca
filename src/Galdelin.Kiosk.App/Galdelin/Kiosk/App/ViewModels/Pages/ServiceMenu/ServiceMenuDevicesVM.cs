/*
 * Service-menu view model for printer, network, card-reader and payment-terminal setup. Most
 * properties are tied to sections of the shared settings object, so an edit on screen is written
 * straight into that object. Each button call only pushes a value into a private Subject. The
 * subscriptions made in InitSettings end with Destroyed, pair the click with the latest selection,
 * and run the async work, which then turns the button back on. Network interface order is kept as
 * a DTO list whose Id is the interface's position in the device manager. Dispose writes that order
 * back as priorities and saves all settings.
 */
using AutoMapper;
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu.ReactiveModels;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Galdelin.Kiosk.Modules.SettingsConfig;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DotNetify;
using Interfaces;
using Interfaces.PosTerminal;
using Microsoft.Extensions.Logging;
using MediatR;
using Garvifen.BusinessObjects.ATCommands;
using Garvifen.BusinessObjects.Devices;
using Utilities.ExtensionHelpers;
using Interfaces.Network;
using Interfaces.Device;
using Galdelin.Kiosk.App.ViewModels.Helpers;
using System.Globalization;
using Galdelin.Kiosk.Utilities.Common.DI;
using Garvifen.BusinessObjects.Printers;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

/// <summary>
/// The base class supplies CardReader, CardReaderRefresh, Destroyed, Logger, Get/Set/Changed and
/// the card-inserted hook that is overridden further down.
/// </summary>
[Timeoutable(300)]
public class ServiceMenuDevicesVM : CardReaderVM
{
    private readonly ILogger<ServiceMenuDevicesVM> _logger;
    private readonly IMapper _mapper;
    private readonly SettingsManager _settingsManager;
    private readonly INetworkDeviceManager _networkDeviceManager;
    protected IDeviceSearchManager<IPosTerminal> PosSearchManager;

    /// <summary>
    /// These section accessors read through the settings manager on every call, so they always
    /// return its current Settings object rather than a copy taken at construction.
    /// </summary>
    public Settings Settings => _settingsManager.Settings;
    public Sections.PrintersSettings PrintersSettings => _settingsManager.Settings.PrintersSettings;
    public Sections.NetworkSettings NetworkSettings => Settings.NetworkSettings;

    public PPPSettings.GprsSettings GprsSettings => _settingsManager.GprsSettings;
    public Sections.DeviceSettings DeviceSettings => Settings.DeviceSettings;

    /// <summary>
    /// PrinterItem holds the printer row the screen last selected. GetItems uses its Index to mark
    /// the focused row, and a delete click uses it as the target.
    /// </summary>
    public ReactiveProperty<bool> UsePrinterManagerEnabled { get; private set; } = new();
    public ReactiveProperty<PrinterItem> PrinterItem { get; private set; } = new();
    /// <summary>
    /// Starts at -1, which matches the empty entry that GetATCommands adds under key -1, so no
    /// command is selected at first.
    /// </summary>
    public ReactiveProperty<int> SelectedATCommand { get; private set; } = new(-1);
    public ReactiveProperty<bool> SendCommandButtonEnabled { get; private set; } = new(true);
    public ReactiveProperty<string> ConsoleATCommad { get; private set; } = new();

    /// <summary>
    /// Click subjects separate the UI call from the work. Each one is subscribed in a Bind method,
    /// so a click sent before InitSettings has run has no effect.
    /// </summary>
    private readonly Subject<Unit> _sendATCommandClick = new();
    private readonly Subject<Unit> _addPrinterClick = new();
    private readonly Subject<Unit> _deletePrinterClick = new();

    public ServiceMenuDevicesVM(ILogger<ServiceMenuDevicesVM> logger, IMapper mapper, SettingsManager settingsManager, INetworkDeviceManager networkDeviceManager, IDeviceSearchManager<IPosTerminal> posSearchManager)
    {
        _logger = logger;
        _mapper = mapper;
        _settingsManager = settingsManager;
        _networkDeviceManager = networkDeviceManager;
        PosSearchManager = posSearchManager;
        // InitSettings must run after every field above is assigned, because the bindings read the
        // settings manager, the network device manager and the mapper at once.
        InitSettings();
    }

    /// <summary>
    /// Команда додавання принтера
    /// </summary>
    public Task OnAddPrinterClick()
    {
        // Only signals the click. The printer is added by AddPrinterClickAsync through the
        // subscription made in BindPrintersSettings.
        _addPrinterClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Команда додавання принтера
    /// </summary>
    public async Task<Unit> AddPrinterClickAsync(CancellationToken token = default)
    {
        try
        {
            // A new printer starts from PrinterTypeSettings defaults. The whole row list is then
            // rebuilt, so the new entry gets the next Index and the UI gets a fresh list instance.
            PrintersSettings.Printers.Add(new PrinterTypeSettings());

            PrinterItems.OnNext(GetItems(PrintersSettings.Printers));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
        }

        return Unit.Value;
    }

    /// <summary>
    /// Команда видалення принтера
    /// </summary>
    public Task OnDeletePrinterClick()
    {
        _deletePrinterClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Команда видалення принтера
    /// </summary>
    public async Task<Unit> DeletePrinterClickAsync(PrinterItem? printer, CancellationToken token = default)
    {
        try
        {
            // Null while no printer row has been selected, in which case the click does nothing.
            if (printer == null)
                return Unit.Value;

            _logger.LogInformation($"Видалення принтера: {printer.Index} {printer.Printer}.");
            // Index is the row's position when GetItems last built the list. Removing index 1 from
            // [A, B, C] leaves [A, C], and the rebuild below renumbers C to 1. An index that is
            // out of range throws here, and the catch logs it.
            PrintersSettings.Printers.RemoveAt(printer.Index);

            PrinterItems.OnNext(GetItems(PrintersSettings.Printers));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
        }

        return Unit.Value;
    }


    /// <summary>
    /// Sets up printers, network, card reader and payment terminal in that order. Every binding and
    /// subscription is tied to Destroyed, so it stops when the screen is torn down.
    /// </summary>
    public void InitSettings()
    {
        BindPrintersSettings();
        BindNetworkSettings();
        BindNfcReader();
        BindPosTerminal();
    }

    public ReactiveProperty<bool> UsePrinterManager { get; private set; }
    public ReactiveProperty<bool> ShowAddPrintersButtons { get; private set; }
    public ReactiveProperty<List<PrinterItem>> PrinterItems { get; private set; }

    /// <summary>
    /// Rebuilt on every read, so serial ports attached after the screen opened appear in the list.
    /// "Auto" and "USB" always come first.
    /// </summary>
    public List<string> PrinterPorts
    {
        get
        {
            var list = new List<string> { "Auto", "USB" };
            list.AddRange(SerialPort.GetPortNames());

            return list;
        }
    }
    public string[] PrinterTypes => Enum.GetNames(typeof(PrinterType));
    public List<int> PrinterCharSize => [6, 7, 8, 10, 12, 14, 16, 18, 20];
    public List<int> PrinterMarginLeft => [0, 5, 10, 15, 20, 30, 40, 50];
    public List<int> PrinterMarginRight => [0, 5, 10, 15, 20, 30, 40, 50];

    private void BindPrintersSettings()
    {
        // The getter lambda picks the settings value to show, and the setter lambda writes UI
        // edits back into PrintersSettings.
        UsePrinterManager = ReactiveBindingHelper.BindTwoWay(
           PrintersSettings,
           x => x.UsePrinterManager,
           v => PrintersSettings.UsePrinterManager = v,
           Destroyed);

        // Rows are made from the Printers collection by GetItems, and edited rows go back through
        // SetPrinterItems, which copies fields into the matching settings entry.
        PrinterItems = ReactiveBindingHelper.BindTwoWay(
           PrintersSettings,
           x => x.Printers,
           c => GetItems(c),
           v => SetPrinterItems(v),
           Destroyed);

        ShowAddPrintersButtons = ReactiveBindingHelper.BindTwoWay(
           PrintersSettings,
           x => x.ShowAddPrintersButtons,
           v => PrintersSettings.ShowAddPrintersButtons = v,
           Destroyed);

        _addPrinterClick
            .TakeUntil(Destroyed)
            .SubscribeAsync(AddPrinterClickAsync);

        // WithLatestFrom turns each delete click into the currently selected PrinterItem, so the
        // handler receives the row rather than the click.
        _deletePrinterClick
            .TakeUntil(Destroyed)
            .WithLatestFrom(PrinterItem, (_, printer) => printer)
            .SubscribeAsync(DeletePrinterClickAsync);
    }

    /// <summary>
    /// Builds one row per printer, with Index set to its position and option lists attached for the
    /// dropdowns. A null or empty sequence yields an empty list.
    /// </summary>
    public List<PrinterItem> GetItems(IEnumerable<PrinterTypeSettings> settings)
    {
        var items = new List<PrinterItem>();

        if (settings != null && settings.Count() > 0)
        {
            // The previously selected row, if any, is read once so that focus can be put back
            // after a rebuild.
            var selectedRow = PrinterItem.Value as PrinterItem;
            int i = 0;
            foreach (var item in settings!)
            {
                var newItem = new PrinterItem
                {
                    Index = i,
                    PrintMarginLeft = item.PrinterMarginLeft,
                    PrintMarginRight = item.PrinterMarginRight,
                    FontSize = item.CharSize,
                    PrintAsImage = item.PrintAsImage,
                    Printer = item.Type,
                    PrinterPort = item.Port,
                    Printers = PrinterTypes.ToList(),
                    PrinterPorts = PrinterPorts,
                    PrintMarginLefts = PrinterMarginRight,
                    PrintMarginRights = PrinterMarginRight,
                    FontSizes = PrinterCharSize,
                    IsFocused = selectedRow?.Index == i
                };

                items.Add(newItem);
                i++;
            }
        }

        return items;
    }

    /// <summary>
    /// Applies edited rows back onto PrintersSettings.Printers by Index. Rows whose Index is
    /// outside the current list are skipped, and a null list changes nothing.
    /// </summary>
    public void SetPrinterItems(List<PrinterItem> values)
    {
        if (values != null)
        {
            var printers = PrintersSettings.Printers;
            foreach (var item in values)
            {
                if (item.Index >= 0 && item.Index < printers.Count)
                {
                    // Enum.Parse throws ArgumentException if the row's printer text is not a
                    // PrinterType name, and nothing in this method catches it.
                    var newPrinterType = (PrinterType)Enum.Parse(typeof(PrinterType), item.Printer);
                    var currentItem = printers[item.Index];
                    currentItem.Name = item.Printer;
                    currentItem.Port = item.PrinterPort;
                    currentItem.PrintAsImage = item.PrintAsImage;
                    // Font and margins are copied from the row only when the type is unchanged.
                    // When the type changes, the row's values are ignored: switching to
                    // PapirusKube2 sets size 7 with margins 5/5, and switching to PapirusError
                    // sets size 14 with margins 5/5. Any other new type keeps the previous stored
                    // font and margins.
                    if (currentItem.PrinterType != newPrinterType)
                    {
                        currentItem.Type = item.Printer;
                        if (newPrinterType == PrinterType.PapirusKube2)
                        {
                            // Each value is written to both the settings entry and the row, so the
                            // row shows the new defaults too.
                            currentItem.CharSize = item.FontSize = 7;
                            currentItem.PrinterMarginLeft = item.PrintMarginLeft = 5;
                            currentItem.PrinterMarginRight = item.PrintMarginRight = 5;
                        }

                        if (newPrinterType == PrinterType.PapirusError)
                        {
                            currentItem.CharSize = item.FontSize = 14;
                            currentItem.PrinterMarginLeft = item.PrintMarginLeft = 5;
                            currentItem.PrinterMarginRight = item.PrintMarginRight = 5;
                        }
                    }
                    else
                    {
                        currentItem.CharSize = item.FontSize;
                        currentItem.PrinterMarginLeft = item.PrintMarginLeft;
                        currentItem.PrinterMarginRight = item.PrintMarginRight;
                    }
                }
            }

            // Emits a rebuilt list so the UI picks up the applied defaults and fresh indexes.
            PrinterItems.OnNext(GetItems(printers));
        }
    }


    public ReactiveProperty<double> ConnectionBrokenTimeout { get; private set; }
    public ReactiveProperty<int> ConnectionAbortiveAttemptsCount { get; private set; }
    public ReactiveProperty<string> GPRSModemBrand { get; private set; }
    public ReactiveProperty<List<string>> GPRSModemBrands { get; private set; }
    public ReactiveProperty<int> PriorityCheckFrequency { get; private set; }
    public ReactiveProperty<bool> ModemIsConfiguredManually { get; private set; }
    public ReactiveProperty<bool> EnablePingCheck { get; private set; }
    public ReactiveProperty<int> PingCheckInterval { get; private set; }
    public ReactiveProperty<bool> EnableModemReset { get; private set; }
    public ReactiveProperty<bool> NeedGetPhoneNumberFromOperator { get; private set; }
    public ReactiveProperty<Dictionary<int, string>> ATCommands { get; private set; }

    /// <summary>
    /// This list is held through the base Get/Set store. Reordering its contents in place does not
    /// call Set, so callers must call Changed themselves.
    /// </summary>
    public List<NetworkDevicePriorityDTO> NetworkDevicePriorities { get => Get<List<NetworkDevicePriorityDTO>>(); set => Set(value); }
    public NetworkDevicePriorityDTO SelectedNetworkDevicePriority { get => Get<NetworkDevicePriorityDTO>(); set => Set(value); }

    /// <summary>
    /// Команда відправки AT команди
    /// </summary>
    public Task SendATCommandClick()
    {
        // The button is turned off before the click is queued. SendATCommand turns it back on in
        // its finally block, whichever way it ends.
        SendCommandButtonEnabled.OnNext(false);
        _sendATCommandClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }

    /// <summary>
    /// commandId is an index into NetworkSettings.ATCommands; -1 or any other out-of-range value
    /// means nothing is selected. Only the first modem from the device manager is used. Every
    /// return path, including the early ones, passes through the finally block.
    /// </summary>
    public async Task<Unit> SendATCommand(int commandId, CancellationToken token = default)
    {
        ATCommandData? conmmand;
        try
        {
            if (commandId > -1 && commandId < NetworkSettings.ATCommands.Length)
            {
                conmmand = NetworkSettings.ATCommands[commandId];
                var modem = _networkDeviceManager.Modems?.FirstOrDefault();
                if (modem != null)
                {
                    await modem.SafeRunCommandAsync(async md =>
                        {
                            string msg = $"Відправка {conmmand}.";
                            Logger.LogInformation(msg);
                            PrintConsoleATCommad(msg + Environment.NewLine);
                            // The result is a pair: Item1 reports success and Item2 holds the
                            // modem's reply text. The reply is printed to the console in both
                            // cases.
                            var result = await md.SendCommandAsync(conmmand, token);
                            if (result.Item1)
                            {
                                Logger.LogInformation($"Відправка АТ команда виконана успішно результат: {result.Item2}.");
                            }
                            else
                            {
                                Logger.LogInformation($"Відправка АТ команда НЕ виконана, результат: {result.Item2}.");
                            }
                            PrintConsoleATCommad($"Результат: {result.Item2}{Environment.NewLine}");
                        });

                    return Unit.Value;
                }
                else
                    PrintConsoleATCommad($"Не знайдено модем для відправки команди. {Environment.NewLine}");

                return Unit.Value;
            }

            // appendLine is false here, so this message replaces the whole console text instead of
            // being added to it.
            PrintConsoleATCommad($"Не обрано AT команду для відправки. {Environment.NewLine}", false);
        }
        catch (Exception ex)
        {
            // A failure is only logged; the console gets no message for it.
            _logger.LogError(ex, ex.Message);
        }
        finally
        {
            SendCommandButtonEnabled.OnNext(true);
        }
        return Unit.Value;
    }

    private void BindNetworkSettings()
    {
        // ConnectionTimeout is a TimeSpan, shown as a number of minutes. A 90-second timeout
        // appears as 1.5, and entering 2 stores two minutes.
        ConnectionBrokenTimeout = ReactiveBindingHelper.BindTwoWay(
            NetworkSettings,
            x => x.ConnectionTimeout,
            c => c.TotalMinutes,
            v => NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(v),
            Destroyed);

        ConnectionAbortiveAttemptsCount = ReactiveBindingHelper.BindTwoWay<Sections.NetworkSettings, int>(
            NetworkSettings,
            x => x.RetryCount,
            v => NetworkSettings.RetryCount = v,
            Destroyed);

        GPRSModemBrand = ReactiveBindingHelper.BindTwoWay(
            NetworkSettings.ModemSettings,
            x => x.Brand,
            v => NetworkSettings.ModemSettings.Brand = v,
            Destroyed);

        // One-way only: the screen shows the brand list but never writes it back. GetOperators
        // puts "Auto" before the configured names.
        GPRSModemBrands = ReactiveBindingHelper.BindOneWay(
            GprsSettings,
            x => x.Settings,
            c => GetOperators(c),
            Destroyed);

        PriorityCheckFrequency = ReactiveBindingHelper.BindTwoWay(
            NetworkSettings,
            x => x.PriorityCheckFrequency,
            v => NetworkSettings.PriorityCheckFrequency = v,
            Destroyed);

        ModemIsConfiguredManually = ReactiveBindingHelper.BindTwoWay<Sections.NetworkSettings, bool>(
            NetworkSettings,
            x => x.ModemSettings.IsConfiguredManually,
            v => NetworkSettings.ModemSettings.IsConfiguredManually = v,
            Destroyed);

        EnablePingCheck = ReactiveBindingHelper.BindTwoWay<Sections.NetworkSettings, bool>(
            NetworkSettings,
            x => x.EnablePingCheck,
            v => NetworkSettings.EnablePingCheck = v,
            Destroyed);

        PingCheckInterval = ReactiveBindingHelper.BindTwoWay<Sections.NetworkSettings, int>(
            NetworkSettings,
            x => x.PingCheckInterval,
            v => NetworkSettings.PingCheckInterval = v,
            Destroyed);

        EnableModemReset = ReactiveBindingHelper.BindTwoWay<Sections.NetworkSettings, bool>(
            NetworkSettings,
            x => x.EnableModemReset,
            v => NetworkSettings.EnableModemReset = v,
            Destroyed);

        NeedGetPhoneNumberFromOperator = ReactiveBindingHelper.BindTwoWay<Sections.NetworkSettings, bool>(
            NetworkSettings,
            x => x.NeedGetPhoneNumberFromOperator,
            v => NetworkSettings.NeedGetPhoneNumberFromOperator = v,
            Destroyed);

        // One-way dictionary of command index to display text, used as the source for
        // SelectedATCommand.
        ATCommands = ReactiveBindingHelper.BindOneWay(
            NetworkSettings,
            x => x.ATCommands,
            c => GetATCommands(c),
            Destroyed);

        _sendATCommandClick
            .TakeUntil(Destroyed)
            .WithLatestFrom(SelectedATCommand, (_, id) => id)
            .SubscribeAsync(SendATCommand);

        // Takes a snapshot of the interfaces when the screen opens. Later changes in the device
        // manager are not reflected here until the screen is rebuilt.
        FillNetworkDevicePriorities();
    }

    /// <summary>
    /// Marks only the item with the chosen Id as active and makes it the selection. Changed is
    /// needed because the list reference itself does not change.
    /// </summary>
    public Task OnSelectedNetworkDevicePriority(NetworkDevicePriorityDTO networkDevice)
    {
        if (networkDevice != null)
        {
            var selectedId = networkDevice.Id;

            networkDevice.IsActive = true;
            NetworkDevicePriorities.Foreach(x => x.IsActive = x.Id == selectedId);
            SelectedNetworkDevicePriority = networkDevice;

            Changed(nameof(NetworkDevicePriorities));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Moves the selected interface by delta places: -1 moves it up, +1 moves it down. The new
    /// position is clamped to the list bounds. With four items, moving the first one up gives 0,
    /// which equals the current index, so nothing changes. Moving index 1 down removes the item and
    /// reinserts it at 2.
    /// </summary>
    private void ChangePriority(int delta)
    {
        // Поточний обраний пріоритет
        var selectedItem = SelectedNetworkDevicePriority;
        // Список пріоритетів
        var list = NetworkDevicePriorities;

        if (selectedItem == null || list == null)
            return;

        // The item is found by Id rather than by reference, because the selection may come from
        // the UI as a separate object.
        int selectedIndex = list.FindIndex(d => d.Id == selectedItem.Id);
        if (selectedIndex == -1)
            return;

        int newIndex = Math.Clamp(selectedIndex + delta, 0, list.Count - 1);
        if (newIndex == selectedIndex)
            return;

        list.RemoveAt(selectedIndex);
        list.Insert(newIndex, selectedItem);

        Changed(nameof(NetworkDevicePriorities));
    }


    /// <summary>
    /// Команда зміни пріоритету виділеного мережевого пристрою
    /// </summary>
    public Task OnPriorityChange(int delta)
    {
        ChangePriority(delta);

        return Task.CompletedTask;
    }


    /// <summary>
    /// The first entry is always "Auto", followed by the Name of each GPRS setting in its stored
    /// order.
    /// </summary>
    private List<string> GetOperators(PPPSettings.GprsSetting[] gprsSettings)
    {
        return new[] { "Auto" }.Concat(
                gprsSettings
                    .Select(s => s.Name))
                .ToList();
    }

    /// <summary>
    /// Keys are array positions, which is the same range SendATCommand checks. Two commands give
    /// keys 0 and 1 plus the added -1 key with empty text, which stands for no selection.
    /// </summary>
    private Dictionary<int, string> GetATCommands(ATCommandData[] commands)
    {
        var dict = commands
           .Select((cmd, index) => new { Id = index, Data = cmd })
           .ToDictionary(x => x.Id, x => x.Data.ToString());

        dict[-1] = string.Empty;
        return dict;
    }

    /// <summary>
    /// In append mode the new text is added after the existing console contents; otherwise it
    /// replaces them.
    /// </summary>
    private void PrintConsoleATCommad(string text, bool appendLine = true)
    {
        if (appendLine)
            ConsoleATCommad.OnNext(ConsoleATCommad.Value + text);
        else
            ConsoleATCommad.OnNext(text);
    }
    /// <summary>
    /// Id is the interface's position in _networkDeviceManager.Interfaces.
    /// SaveNetworkDevicePriorities depends on this to find each device again with
    /// ElementAtOrDefault.
    /// </summary>
    private void FillNetworkDevicePriorities()
    {
        List<NetworkDevicePriorityDTO> result = new List<NetworkDevicePriorityDTO>();
        int id = 0;
        foreach (var item in _networkDeviceManager.Interfaces)
        {
            var dto = _mapper.Map<NetworkDevicePriorityDTO>(item);
            dto.Id = id;
            result.Add(dto);
            id++;
        }

        NetworkDevicePriorities = result;
    }

    /// <summary>
    /// Each interface's priority becomes its 1-based position in the edited list. If the list order
    /// is Ids [2, 0, 1], interface 2 gets 1, interface 0 gets 2 and interface 1 gets 3. An empty
    /// list leaves everything as it was.
    /// </summary>
    private void SaveNetworkDevicePriorities()
    {
        var list = NetworkDevicePriorities;
        if (list.Count > 0)
        {
            foreach (var item in list)
            {
                var device = _networkDeviceManager.Interfaces.ElementAtOrDefault(item.Id);
                if (device != null)
                {
                    int index = list.FindIndex(x => x.Id == item.Id);
                    if (index != -1)
                        device.Priority = index + 1;
                }
            }

            // After priorities are set, the manager is reordered and its current settings are
            // copied into NetworkSettings, so the Save in Dispose stores the new order.
            _networkDeviceManager.Reorder();
            NetworkSettings.InterfaceSettings = _networkDeviceManager.CurrentSettings;
        }
    }


    public ReactiveProperty<bool> UseNfcReader { get; private set; }

    public string NfcReaderName { get => Get<string>(); set => Set(value); }
    public string NfcReaderValue { get => Get<string>(); set => Set(value); }
    public bool NfcReaderResult { get => Get<bool>(); set => Set(value); }

    private readonly Subject<Unit> _sendSearchNfcReaderClick = new();

    public ReactiveProperty<bool> SearchNfcReaderButtonEnabled { get; private set; } = new(true);

    private void BindNfcReader()
    {
        UseNfcReader = ReactiveBindingHelper.BindTwoWay(
            DeviceSettings,
            x => x.UseNfcReader,
            v => DeviceSettings.UseNfcReader = v,
            Destroyed);

        // Fills in the reader name when the screen opens. If CardReader.Open(false) fails,
        // "Невідомо" is shown in place of the model and serial.
        UpdateNfcControls();

        _sendSearchNfcReaderClick
                    .TakeUntil(Destroyed)
                    .SubscribeAsync(SearchNfcReader);
    }

    private void UpdateNfcControls()
    {
        bool result = CardReader.Open(false);
        NfcReaderName = result ? $"{CardReader.Device.GetModel()} {CardReader.Device.GetSerial()}" : "Невідомо";
    }

    public Task OnSearchNfcReaderClick()
    {
        // The search button is turned off here and turned back on by SearchNfcReader's finally
        // block.
        SearchNfcReaderButtonEnabled.OnNext(false);
        _sendSearchNfcReaderClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }

    /// <summary>
    /// A successful read shows issuer, number and expiry, with the expiry formatted as two-digit
    /// month and year using the invariant culture. Otherwise the result code and its description
    /// are shown. The base handler is still called afterwards.
    /// </summary>
    protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
    {
        NfcReaderResult = (e.Result == OperationResult.Success);
        NfcReaderValue = !NfcReaderResult
                            ? $"Reader {e.Result}. {e.Description}"
                            : $"Reader Ok. {e.Value.Issuer} {e.Value.Number} {e.Value.ValidTill.ToString("MM/yy", CultureInfo.InvariantCulture)}";

        base.CardReaderOnCardInserted(sender, e);
    }

    /// <summary>
    /// Runs synchronously even though it returns a Task. If the device is already initialized it
    /// returns at once without searching, and the finally block still turns the button back on.
    /// </summary>
    private Task<Unit> SearchNfcReader(CancellationToken token = default)
    {
        try
        {
            if (CardReader.Device.IsInitialized)
                return Task.FromResult(Unit.Value);

            _logger.LogInformation("NFC Reader не знайдений, починаємо пошук...");
            bool result = CardReader.Search();

            if (result)
            {
                UpdateNfcControls();
                // Only after a successful search are the name refreshed and the base class's
                // reader state reset.
                CardReaderRefresh();
            }
        }
        finally
        {
            SearchNfcReaderButtonEnabled.OnNext(true);
        }

        return Task.FromResult(Unit.Value);
    }

    public static List<string> PosList { get; } = [PaymentMethod.Express.ToString(), PaymentMethod.IDTechMotoPayClover.ToString(), PaymentMethod.PayOnTerminalSdk.ToString()];
    public static List<string> PosConnectionTypeList { get; } = [ConnectionType.USB.ToString(), ConnectionType.TCP.ToString()];

    public ReactiveProperty<bool> UsePosTerminal { get; private set; }
    public ReactiveProperty<bool> EnableAutoSettlement { get; private set; }
    public ReactiveProperty<bool> EnablePosLogs { get; private set; }

    public ReactiveProperty<string> PosType { get; private set; }
    public ReactiveProperty<string> PosConnectionType { get; private set; }
    public ReactiveProperty<string> PosIpAddress { get; private set; }
    public ReactiveProperty<string> PosIpPort { get; private set; }
    public List<string> PosTypes { get => Get<List<string>>(); set => Set(value); }
    public List<string> PosConnectionTypes { get => Get<List<string>>(); set => Set(value); }
    public string PosState { get => Get<string>(); set => Set(value); }
    public string PosModel { get => Get<string>(); set => Set(value); }

    private readonly Subject<Unit> _sendZReportClick = new();
    private readonly Subject<Unit> _sendPosTestClick = new();
    private readonly Subject<Unit> _sendSearchPosClick = new();
    private readonly Subject<Unit> _sendActivatePosClick = new();
    private readonly Subject<Unit> _sendDeactivatePosClick = new();
    private readonly Subject<Unit> _sendUpdateSoftwarePosClick = new();

    /// <summary>
    /// Only these payment types may keep a TCP connection. Picking any other type forces the
    /// connection type to USB in PosSlected.
    /// </summary>
    private string[] _posWithEthConnection = [PaymentMethod.Express.ToString(), PaymentMethod.IDTechMotoPayClover.ToString()];

    /// <summary>
    /// Every disable flag starts true, so all terminal buttons stay off until the first
    /// UpdatePosInfo probe finishes.
    /// </summary>
    public ReactiveProperty<bool> DisableAllPosButtons { get; private set; } = new(true);
    public ReactiveProperty<bool> DisableZReportButton { get; private set; } = new(true);
    public ReactiveProperty<bool> DisablePosTestButton { get; private set; } = new(true);
    public ReactiveProperty<bool> DisableSearchPosButton { get; private set; } = new(true);
    public ReactiveProperty<bool> DisableActivatePosButton { get; private set; } = new(true);
    public ReactiveProperty<bool> DisableDeactivatePosButton { get; private set; } = new(true);
    public ReactiveProperty<bool> DisableUpdateSoftwarePosButton { get; private set; } = new(true);

    private void BindPosTerminal()
    {
        UsePosTerminal = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.UsePosTerminal, v => DeviceSettings.UsePosTerminal = v, Destroyed);
        EnableAutoSettlement = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.EnableAutoSettlement, v => DeviceSettings.EnableAutoSettlement = v, Destroyed);
        EnablePosLogs = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.EnablePosLogs, v => DeviceSettings.EnablePosLogs = v, Destroyed);

        // The setter goes through PosSlected instead of writing DeviceSettings directly, so that
        // the connection type can be forced to USB.
        PosType = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.PosType, v => { PosSlected(v); }, Destroyed);
        PosConnectionType = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.PosConnectionType, v => DeviceSettings.PosConnectionType = v, Destroyed);
        PosIpAddress = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.PosIpAddress, v => DeviceSettings.PosIpAddress = v, Destroyed);
        PosIpPort = ReactiveBindingHelper.BindTwoWay(DeviceSettings, x => x.PosIpPort, v => DeviceSettings.PosIpPort = v, Destroyed);
        PosTypes = PosList;
        PosConnectionTypes = PosConnectionTypeList;
        // The first probe skips the ping and turns all buttons back on when it finishes.
        UpdatePosInfo(false, true);

        _sendZReportClick.TakeUntil(Destroyed).SubscribeAsync(SendZReport);
        _sendPosTestClick.TakeUntil(Destroyed).SubscribeAsync(PosTest);
        _sendSearchPosClick.TakeUntil(Destroyed).SubscribeAsync(SearchPos);
        _sendActivatePosClick.TakeUntil(Destroyed).SubscribeAsync(ActivatePos);
        _sendDeactivatePosClick.TakeUntil(Destroyed).SubscribeAsync(DeactivatePos);
        _sendUpdateSoftwarePosClick.TakeUntil(Destroyed).SubscribeAsync(UpdateSoftwarePos);
    }

    private void PosSlected(string value)
    {
        DeviceSettings.PosType = value;
        if (!_posWithEthConnection.Contains(value))
            DeviceSettings.PosConnectionType = ConnectionType.USB.ToString();
    }

    public Task OnSendZReportClick()
    {
        _sendZReportClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }
    public Task OnPosTestClick()
    {
        _sendPosTestClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }
    public Task OnSearchPosClick()
    {
        _sendSearchPosClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }
    public Task OnActivatePosClick()
    {
        _sendActivatePosClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }
    public Task OnDeactivatePosClick()
    {
        _sendDeactivatePosClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }
    public Task OnUpdateSoftwarePosClick()
    {
        _sendUpdateSoftwarePosClick.OnNext(Unit.Value);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The settlement manager is resolved fresh for each run and disposed afterwards. A null or
    /// false Result counts as failure and shows the error message.
    /// </summary>
    private async Task<Unit> SendZReport(CancellationToken token = default)
    {
        DisableAllPosButtons.OnNext(true);
        // The blocking call runs on a worker thread so the UI call can return while it works. The
        // buttons are turned back on only after the call completes.
        await Task.Run(() =>
        {
            try
            {
                DisableAllPosButtons.OnNext(true);
                using (var posSettlementManager = DependencyManager.Resolve<IPosSettlementManager>())
                {
                    var result = posSettlementManager.Settlement();
                    PosState = result.Result == true ? "Звірка пройшла успішно" : $"Помилка: {result.ErrorMessage}";
                }
            }
            finally
            {
                DisableAllPosButtons.OnNext(false);
            }
        });

        return Unit.Value;
    }

    private async Task<Unit> PosTest(CancellationToken token = default)
    {
        DisableAllPosButtons.OnNext(true);
        await Task.Run(() =>
        {
            try
            {
                // Only a connection check is made here; the button flags set by UpdatePosInfo stay as
                // they were.
                using (var posPaymentManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    var result = posPaymentManager.CheckConnection();
                    PosState = result == true ? "POS Тест ОК" : "POS Тест не пройдено";
                }
            }
            finally
            {
                DisableAllPosButtons.OnNext(false);
            }
        });

        return Unit.Value;
    }

    private async Task<Unit> SearchPos(CancellationToken token = default)
    {
        DisableAllPosButtons.OnNext(true);
        // try/finally makes sure the buttons come back on even when the search throws. Device info
        // is refreshed only after a successful search.
        await Task.Run(() =>
        {
            try
            {
                // A search manager is resolved for this call and disposed afterwards.
                using (var searchManager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>())
                {
                    _logger.LogInformation("POS розпочинаємо пошук...");
                    bool result = searchManager.Search();
                    if (result)
                    {
                        UpdatePosInfo(false, false);
                    }
                }
            }
            finally
            {
                DisableAllPosButtons.OnNext(false);
            }
        });

        return Unit.Value;
    }

    private async Task<Unit> ActivatePos(CancellationToken token = default)
    {
        DisableAllPosButtons.OnNext(true);
        await Task.Run(() =>
        {
            try
            {
                using (var posPaymentManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    var result = posPaymentManager.Activate();
                    // UpdatePosInfo starts its probe in the background and does not wait for it. Its
                    // own PosState text can therefore replace the activation message when the probe
                    // finishes.
                    UpdatePosInfo(false, false);
                    PosState = result == true ? "Активація POS виконана" : "Виникла помилка. Детальніше див. логи";
                }
            }
            finally
            {
                DisableAllPosButtons.OnNext(false);
            }
        });

        return Unit.Value;
    }

    private async Task<Unit> DeactivatePos(CancellationToken token = default)
    {
        DisableAllPosButtons.OnNext(true);
        await Task.Run(() =>
        {
            try
            {
                using (var posPaymentManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    var result = posPaymentManager.Deactivate();
                    // Same order as activation: the probe is started, then the result message is set,
                    // and the probe's text may later overwrite it.
                    UpdatePosInfo(false, false);
                    PosState = result == true ? "Деактивація POS виконана" : "Виникла помилка. Детальніше див. логи";
                }
            }
            finally
            {
                DisableAllPosButtons.OnNext(false);
            }
        });

        return Unit.Value;
    }
    private async Task<Unit> UpdateSoftwarePos(CancellationToken token = default)
    {
        DisableAllPosButtons.OnNext(true);
        await Task.Run(() =>
        {
            try
            {
                using (var posPaymentManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    // Firmware update goes through the same payment manager. UpdatePosInfo is started
                    // after the state text is set.
                    var result = posPaymentManager.UpdateFirmware();
                    PosState = result == true ? "POS Ok" : "POS команда не надіслана";
                    UpdatePosInfo(false, false);
                }
            }
            finally
            {
                DisableAllPosButtons.OnNext(false);
            }
        });

        return Unit.Value;
    }

    /// <summary>
    /// Started without being awaited: it opens a fresh payment manager, optionally pinging, and
    /// sets the state and model text. When a terminal is found, test and Z-report are enabled while
    /// search, activate and deactivate are disabled; when none is found, the reverse applies.
    /// Firmware update is enabled only when the selected type is PayOnTerminalSdk and a terminal
    /// was found. DisableAllPosButtons is cleared here only when enableAllBtn is true.
    /// </summary>
    private void UpdatePosInfo(bool needPing = true, bool enableAllBtn = false)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                bool isFoundPos;

                using (var posPaymentManager = DependencyManager.Resolve<IPosPaymentManager>())
                {
                    isFoundPos = await posPaymentManager.OpenAsync(showErorMessage: false, needPing);
                    PosState = isFoundPos == true ? "ОК" : "Не знайдено.";
                    PosModel = isFoundPos ? $"{posPaymentManager.GetModel()} {posPaymentManager.GetSerial()}" : "Невідомо";
                }
                DisablePosTestButton.OnNext(!isFoundPos);
                DisableSearchPosButton.OnNext(isFoundPos);
                DisableActivatePosButton.OnNext(isFoundPos);
                DisableDeactivatePosButton.OnNext(isFoundPos);
                DisableZReportButton.OnNext(!isFoundPos);
                DisableUpdateSoftwarePosButton.OnNext(!((string)PosType == PaymentMethod.PayOnTerminalSdk.ToString() && isFoundPos == true));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
            finally
            {
                if (enableAllBtn)
                    DisableAllPosButtons.OnNext(false);
            }

        });
    }

    /// <summary>
    /// The interface order must be copied into NetworkSettings before Save, or the reordering would
    /// not be stored. Settings are saved before the base class is disposed.
    /// </summary>
    public override void Dispose()
    {
        SaveNetworkDevicePriorities();
        _settingsManager?.Save();
        base.Dispose();
    }
}
