/*
 * Builds the service-menu tab for device settings: a content host with five group boxes, for
 * receipt printers, network and modem, NFC reader, POS terminal and the self-service checkout
 * bridge. OnInitialized fills the option lists through LoadData and reads the kiosk's IPv4 address
 * once, before the first render. BuildRenderTree then hands each group a RenderFragment built by
 * one private method. Every input binds its value to a settings property through an EventCallback
 * that writes the new value straight back. Some rows appear only for certain choices, such as the
 * connection fields for POS models listed in PosWithConnetictionType, and Dispose calls
 * SaveSetting once the tab goes away.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.PrinterSettings;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.NetworkInterfacesPriority;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Garvifen.BusinessObjects.Enums;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.CountInputs;
using SettingsConfig.PPPSettings;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Garvifen.BusinessObjects.Printers;
using Garvifen.BusinessObjects.Devices;

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems
    {
    /// <summary>
    /// Derives from BaseMenuTab and overrides its initialization, disposal and render steps. The UI
    /// is built in C# with RenderTreeBuilder instead of markup. The class's own state is limited to
    /// the option lists, the selected Printer and LocalIpAddress; every other value it shows is
    /// read from and written to settings objects.
    /// </summary>
    public class DevicesContent : BaseMenuTab
        {
        #region pos

        /// <summary>
        /// POS model names whose connection type can be chosen; HasPosConnectionType reads it on
        /// every render. DSMECR311 is in PosList but not in this set, so picking it hides the
        /// connection-type select and the TCP address fields. Entries are enum names, so they match
        /// the strings stored in DeviceSettings.PosType.
        /// </summary>
        public readonly HashSet<string> PosWithConnetictionType = new()
            {
            PaymentMethod.NewPosPol2000.ToString(),
            PaymentMethod.WoyousaImba.ToString(),
            };

        /// <summary>
        /// Models offered in the POS select, as PaymentMethod names. The list is static and shared
        /// by every instance of the tab; LoadData turns it into PosTypes.
        /// </summary>
        public static List<string> PosList { get; } = new()
            {
            PaymentMethod.NewPosPol2000.ToString(),
            PaymentMethod.WoyousaImba.ToString(),
            PaymentMethod.DSMECR311.ToString()
            };

        /// <summary>
        /// LoadData fills this and the next lists by replacing them, not appending to them, so
        /// calling it again does not duplicate entries.
        /// </summary>
        public List<SelectItem<string>> GPRSModemBrands { get; set; } = new();

        public List<SelectItem<string>> PosConnectionTypes { get; set; } = new();

        public List<SelectItem<string>> PosTypes { get; set; } = new();

        /// <summary>
        /// One item per CashDeskConnectionType value. The cash-desk section shows the COM fields
        /// for Com and the IP fields for every other value.
        /// </summary>
        public List<SelectItem<CashDeskConnectionType>> CashDeskConnectionTypes { get; set; } = new();

        /// <summary>
        /// Fixed baud rates for the checkout serial link. The text is the number as written and the
        /// value is the same number as an int, which is what CashDeskSettings.BaudRate receives.
        /// </summary>
        public List<SelectItem<int>> CashDeskBaudRates { get; set; } = new()
            {
                  new SelectItem<int>()
                  {
                      Text = "9600",
                      Value = 9600
                  },
                  new SelectItem<int>()
                  {
                      Text = "19200",
                      Value = 19200
                  },
                  new SelectItem<int>()
                  {
                      Text = "38400",
                      Value = 38400
                  },
                  new SelectItem<int>()
                  {
                      Text = "57600",
                      Value = 57600
                  },
                   new SelectItem<int>()
                  {
                      Text = "115200",
                      Value = 115200
                  },
            };
      

        /// <summary>
        /// Printer picked in PrinterItemsList, set through its PrinterChanged callback. It stays
        /// null until a printer is picked, which keeps the Delete button disabled and makes
        /// OnRemovePrinterAsync do nothing.
        /// </summary>
        public PrinterData? Printer { get; set; }

        public bool HasSelectedPrinter => Printer != null;

        /// <summary>
        /// Rebuilt on every read, so the port names come from the operating system each time the
        /// COM branch renders, and a port plugged in while the tab is open appears on the next
        /// render. A null result from GetPortNames becomes an empty list, leaving the select with
        /// no items.
        /// </summary>
        public List<SelectItem<string>> CashDeskComPorts
            {
            get
                {
                var portNames = SerialPort.GetPortNames()?.ToList() ?? new List<string>();
                return portNames.ToSelectItems().ToList();
                }
            }
            

        /// <summary>
        /// Base initialization runs first, then LoadData, so the lists exist before BuildRenderTree
        /// reads them. The local address is read only once here; afterwards it changes only through
        /// the button that calls OnUseLocalIpAsync.
        /// </summary>
        protected override void OnInitialized()
            {
            base.OnInitialized();
            LoadData();

            LocalIpAddress = GetLocalIpAddress();
            }

        /// <summary>
        /// Re-reads the address so the button reflects the current network state, not the state at
        /// initialization. If no address is found, LocalIpAddress becomes null and the stored
        /// cash-desk address is left as it was; the re-render then disables the button and shows
        /// the fallback text. The work is synchronous, hence the completed task.
        /// </summary>
        private Task OnUseLocalIpAsync()
            {
            LocalIpAddress = GetLocalIpAddress();
            if (LocalIpAddress != null)
                {
                CashDeskSettings.IpAddress = LocalIpAddress;
                }
            return Task.CompletedTask;
            }

        /// <summary>
        /// True only when DeviceSettings.PosType is one of the names in PosWithConnetictionType; a
        /// null or unknown type gives false. It is evaluated on every render of the POS section, so
        /// changing the model shows or hides the connection rows at once.
        /// </summary>
        public bool HasPosConnectionType => PosWithConnetictionType.Contains(DeviceSettings.PosType);

        /// <summary>
        /// Names of every ConnectionType value, rebuilt on each read. LoadData turns them into
        /// PosConnectionTypes, and BuildPosContent compares the stored choice against the name of
        /// Tcp.
        /// </summary>
        public List<string> ConnectionTypes
            {
            get
                {
                return Enum.GetNames(typeof(Garvifen.BusinessObjects.Devices.ConnectionType)).ToList();
                }
            }
        private static string? GetLocalIpAddress()
            {
            try
                {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n =>
                        n.OperationalStatus == OperationalStatus.Up &&
                        n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .OrderBy(n =>
                        n.GetIPProperties().GatewayAddresses
                            .Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork &&
                                      !g.Address.Equals(IPAddress.Any)) ? 0 : 1)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                    ?.ToString();
                }
            catch (Exception)
                {
                return null;
                }
            }

        /// <summary>
        /// Null means no address was found. The cash-desk section then shows a fallback label and
        /// disables the insert button.
        /// </summary>
        public string? LocalIpAddress { get; private set; }
        /// <summary>
        /// Builds the select lists. The modem list always starts with an Auto entry, followed by
        /// one item per GprsSettings.Settings entry. Both selectors read Name, so the shown text
        /// and the stored brand are the same string.
        /// </summary>
        protected void LoadData()
            {
            GPRSModemBrands = new List<SelectItem<string>>()
                {
                    new SelectItem<string>()
                    {
                        Text = "Auto",
                        Value = "Auto"
                    }
                }.Concat(GprsSettings.Settings.ToSelectItems(
                s => s.Name,
                v => v.Name)).ToList();

            PosTypes = PosList.ToSelectItems().ToList();
            PosConnectionTypes = ConnectionTypes.ToSelectItems().ToList();
            // Enum.GetValues returns an untyped Array, so Cast is needed before Select. The text
            // of each item is the value's name.
            CashDeskConnectionTypes = Enum.GetValues(
            typeof(CashDeskConnectionType)
            )
            .Cast<CashDeskConnectionType>()
            .Select(v => new SelectItem<CashDeskConnectionType>
                 {
                    Text = v.ToString(),
                    Value = v
                 })
            .ToList();          
            }


        /// <summary>
        /// Acts only when a printer is selected; it then removes every entry of
        /// PrinterSettings.Printers that equals the selected printer's PrinterSettings.
        /// </summary>
        private async Task OnRemovePrinterAsync()
            {
            if (HasSelectedPrinter)
                {
                PrinterSettings.Printers.RemoveWhere(x => x == Printer.PrinterSettings);
                }
            }

        /// <summary>
        /// Appends a printer with default PrinterTypeSettings to PrintersSettings.Printers. It is
        /// reached only through the Add button, which renders only when ShowAddPrintersButtons is
        /// set.
        /// </summary>
        private async Task OnAddPrinterAsync()
            {
            PrintersSettings.Printers.Add(new PrinterTypeSettings());
            }

        #endregion

        /// <summary>
        /// SaveSetting runs last, after base disposal, when Blazor disposes the tab as it leaves
        /// the render tree.
        /// </summary>
        public override void Dispose()
            {
            base.Dispose();
            SaveSetting();
            }

        /// <summary>
        /// Each GroupBox gets its body as a RenderFragment that wraps a private builder method. The
        /// fragment runs when GroupBox renders its ChildContent, so it reads the current settings
        /// at that moment. Sequence numbers only need to be fixed and unique within one builder
        /// method, which is why each fragment method starts its own numbering at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-host");

            builder.OpenComponent<GroupBox>(2);
            builder.AddComponentParameter(3, "Header", "Принтер");
            builder.AddComponentParameter(4, "ChildContent", new RenderFragment(BuildPrinterContent));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(5);
            builder.AddComponentParameter(6, "Header", "Мережа");
            builder.AddComponentParameter(7, "ChildContent", new RenderFragment(BuildNetworkContent));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(8);
            builder.AddComponentParameter(9, "Header", "NFC Reader");
            builder.AddComponentParameter(10, "ChildContent", new RenderFragment(BuildNfcContent));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(11);
            builder.AddComponentParameter(12, "Header", "POS-термінал");
            builder.AddComponentParameter(13, "ChildContent", new RenderFragment(BuildPosContent));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(14);
            builder.AddComponentParameter(15, "Header", "Міст для каси самообслговування (КСО)");
            builder.AddComponentParameter(16, "ChildContent", new RenderFragment(BuildCashDeskContent));
            builder.CloseComponent();

            builder.CloseElement();
            }

        /// <summary>
        /// The left column lists printers through PrinterItemsList, bound both ways to Printer. The
        /// right column holds the optional Add and Delete buttons and the printer-manager check
        /// box.
        /// </summary>
        private void BuildPrinterContent(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "printer-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "prenters");
            builder.OpenComponent<PrinterItemsList>(4);
            builder.AddComponentParameter(5, "Printer", Printer);
            // The callback is created with this component as receiver, so Blazor re-renders the
            // tab after Printer changes, which refreshes the Delete button's Disabled state.
            builder.AddComponentParameter(6, "PrinterChanged", EventCallback.Factory.Create<PrinterData>(this, value => Printer = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "printer-control");
            // Add and Delete appear together or not at all, while the check box below renders
            // either way. When they are hidden, sequence numbers 9 to 17 are skipped, which lets
            // Blazor tell the two layouts apart.
            if (PrintersSettings.ShowAddPrintersButtons)
                {
                builder.OpenComponent<Button>(9);
                builder.AddComponentParameter(10, "Text", "Додати");
                builder.AddComponentParameter(11, "CssClass", "printer-btn");
                builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnAddPrinterAsync));
                builder.CloseComponent();

                builder.OpenComponent<Button>(13);
                builder.AddComponentParameter(14, "Text", "Видалити");
                builder.AddComponentParameter(15, "Disabled", !HasSelectedPrinter);
                builder.AddComponentParameter(16, "CssClass", "printer-btn");
                builder.AddComponentParameter(17, "OnClickAction", EventCallback.Factory.Create(this, OnRemovePrinterAsync));
                builder.CloseComponent();
                }
            builder.OpenComponent<CheckBox>(18);
            builder.AddComponentParameter(19, "Text", "Використовувати менеджер принтерiв");
            builder.AddComponentParameter(20, "IsChecked", PrintersSettings.UsePrinterManager);
            builder.AddComponentParameter(21, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => PrintersSettings.UsePrinterManager = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            }

        /// <summary>
        /// The first grid pairs a caption with each input. NetworkInterfacePriority sits between
        /// the two grids, and the AT-command sender is nested in its own group box at the end.
        /// </summary>
        private void BuildNetworkContent(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "two-column-grid");

            builder.AddMarkupContent(4, "<div>Максимально допустимий час відсутності мережевого з'єднання, після якого термінал переходить в аварійний режим. Значення в хвилинах:</div>");
            builder.OpenComponent<ExtTextBox>(5);
            builder.AddComponentParameter(6, "Tag", "Час відсутності мережевого з'єднання, після якого термінал переходить в аварійний режим:");
            builder.AddComponentParameter(7, "LabelText", "Значення в хвилинах:");
            builder.AddComponentParameter(8, "IsTextBinding", true);
            // When complete the value may have one or two digits, and while typing zero to two, so
            // the timeout ranges from 0 to 99 minutes. The text is converted through
            // TimeConverters in both directions.
            builder.AddComponentParameter(9, "CompleteMask", "^\\d{1,2}$");
            builder.AddComponentParameter(10, "ProcessMask", "^\\d{0,2}$");
            builder.AddComponentParameter(11, "FullMask", "^\\d{2}$");
            builder.AddComponentParameter(12, "KeyboardType", KeyboardType.Numeric);
            builder.AddComponentParameter(13, "MaxChars", (int?)2);
            builder.AddComponentParameter(14, "CssClass", "");
            builder.AddComponentParameter(15, "EnableHorizontalAutoscroll", true);
            builder.AddComponentParameter(16, "NeedOpenKeyboard", true);
            builder.AddComponentParameter(17, "SetValueOnOpen", false);
            builder.AddComponentParameter(18, "HighlightIsActive", true);
            builder.AddComponentParameter(19, "IsActive", true);
            builder.AddComponentParameter(20, "Text", TimeConverters.TimeSpanToMinutesString(NetworkSettings.ConnectionTimeout));
            builder.AddComponentParameter(21, "TextChanged", EventCallback.Factory.Create<string>(this, val => NetworkSettings.ConnectionTimeout = TimeConverters.MinutesToTimeSpanString(val)));
            builder.CloseComponent();

            builder.AddMarkupContent(22, "<div>Максимально допустима кількість невдалих з'єднань з сервером, після якого термінал переходить в аварійний режим:</div>");
            builder.OpenComponent<ExtTextBox>(23);
            builder.AddComponentParameter(24, "Tag", "Кількість невдалих з'єднань з сервером:");
            builder.AddComponentParameter(25, "LabelText", "Кількість:");
            builder.AddComponentParameter(26, "IsTextBinding", true);
            // The same two-digit limit as the timeout, so 0 to 99 failed attempts. IntConverters
            // formats the count as a decimal string (format D) and parses edits back.
            builder.AddComponentParameter(27, "CompleteMask", "^\\d{1,2}$");
            builder.AddComponentParameter(28, "ProcessMask", "^\\d{0,2}$");
            builder.AddComponentParameter(29, "FullMask", "^\\d{2}$");
            builder.AddComponentParameter(30, "KeyboardType", KeyboardType.Numeric);
            builder.AddComponentParameter(31, "MaxChars", (int?)2);
            builder.AddComponentParameter(32, "CssClass", "");
            builder.AddComponentParameter(33, "EnableHorizontalAutoscroll", true);
            builder.AddComponentParameter(34, "NeedOpenKeyboard", true);
            builder.AddComponentParameter(35, "SetValueOnOpen", false);
            builder.AddComponentParameter(36, "HighlightIsActive", true);
            builder.AddComponentParameter(37, "IsActive", true);
            builder.AddComponentParameter(38, "Text", IntConverters.ToString(NetworkSettings.RetryCount, "D"));
            builder.AddComponentParameter(39, "TextChanged", EventCallback.Factory.Create<string>(this, val => NetworkSettings.RetryCount = IntConverters.FromString(val)));
            builder.CloseComponent();

            builder.AddMarkupContent(40, "<div>Оператор зв'язку: </div>");
            builder.OpenComponent<SelectBox<string>>(41);
            // GPRSModemBrands was filled in LoadData. Choosing Auto stores the string Auto as the
            // brand.
            builder.AddComponentParameter(42, "Items", GPRSModemBrands);
            builder.AddComponentParameter(43, "Value", NetworkSettings.ModemSettings.Brand);
            builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NetworkSettings.ModemSettings.Brand = value));
            builder.CloseComponent();

            builder.AddMarkupContent(45, "<div>Інтервал перевірки доступності основного підключення при використанні резервного (в секундах):</div>");
            builder.OpenComponent<ExtTextBox>(46);
            builder.AddComponentParameter(47, "Tag", "Інтервал перевірки доступності основного підключення при використанні резервного (в секундах):");
            builder.AddComponentParameter(48, "LabelText", "Cекунди:");
            builder.AddComponentParameter(49, "IsTextBinding", true);
            // Up to five digits, so the check interval ranges from 0 to 99999 seconds.
            builder.AddComponentParameter(50, "CompleteMask", "^\\d{1,5}$");
            builder.AddComponentParameter(51, "ProcessMask", "^\\d{0,5}$");
            builder.AddComponentParameter(52, "FullMask", "^\\d{5}$");
            builder.AddComponentParameter(53, "KeyboardType", KeyboardType.Numeric);
            builder.AddComponentParameter(54, "MaxChars", (int?)5);
            builder.AddComponentParameter(55, "CssClass", "");
            builder.AddComponentParameter(56, "EnableHorizontalAutoscroll", true);
            builder.AddComponentParameter(57, "NeedOpenKeyboard", true);
            builder.AddComponentParameter(58, "SetValueOnOpen", false);
            builder.AddComponentParameter(59, "HighlightIsActive", true);
            builder.AddComponentParameter(60, "IsActive", true);
            builder.AddComponentParameter(61, "Text", IntConverters.ToString(NetworkSettings.PriorityCheckFrequency, "D"));
            builder.AddComponentParameter(62, "TextChanged", EventCallback.Factory.Create<string>(this, val => NetworkSettings.PriorityCheckFrequency = IntConverters.FromString(val)));
            builder.CloseComponent();

            builder.AddMarkupContent(63, "<div>Ручне налаштування модемного з'єднання:</div>");
            builder.OpenComponent<CheckBox>(64);
            builder.AddComponentParameter(65, "IsChecked", NetworkSettings.ModemSettings.IsConfiguredManually);
            builder.AddComponentParameter(66, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => NetworkSettings.ModemSettings.IsConfiguredManually = value));
            builder.CloseComponent();

            builder.AddMarkupContent(67, "<div>Увімкнути регулярну перевірку Ping:</div>");
            builder.OpenComponent<CheckBox>(68);
            builder.AddComponentParameter(69, "IsChecked", NetworkSettings.EnablePingCheck);
            builder.AddComponentParameter(70, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => NetworkSettings.EnablePingCheck = value));
            builder.CloseComponent();

            builder.AddMarkupContent(71, "<div>Інтервал Ping в секундах:</div>");
            builder.OpenComponent<CountInput>(72);
            // Steps of 30 from 30 to 43200 seconds, that is half a minute up to twelve hours,
            // giving 43200 / 30 = 1440 possible values.
            builder.AddComponentParameter(73, "Step", 30);
            builder.AddComponentParameter(74, "Min", 30);
            builder.AddComponentParameter(75, "Max", 43200);
            builder.AddComponentParameter(76, "Count", NetworkSettings.PingCheckInterval);
            builder.AddComponentParameter(77, "CountChanged", EventCallback.Factory.Create<int>(this, value => NetworkSettings.PingCheckInterval = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Rendered without parameters from this tab.
            builder.OpenComponent<NetworkInterfacePriority>(78);
            builder.CloseComponent();

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "two-column-grid");

            builder.AddMarkupContent(81, "<div>Використовувати АТ команди для відновлення звязку (для com модемів):</div>");
            builder.OpenComponent<CheckBox>(82);
            builder.AddComponentParameter(83, "IsChecked", NetworkSettings.EnableModemReset);
            builder.AddComponentParameter(84, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => NetworkSettings.EnableModemReset = value));
            builder.CloseComponent();

            builder.AddMarkupContent(85, "<div>Отримання номера телефону за допомогою USSD команд:</div>");
            builder.OpenComponent<CheckBox>(86);
            builder.AddComponentParameter(87, "IsChecked", NetworkSettings.NeedGetPhoneNumberFromOperator);
            builder.AddComponentParameter(88, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => NetworkSettings.NeedGetPhoneNumberFromOperator = value));
            builder.CloseComponent();
            builder.CloseElement();

            // A nested group box whose body comes from BuildModemCommandsContent, which hosts
            // ModemCommandSender without parameters.
            builder.OpenComponent<GroupBox>(89);
            builder.AddComponentParameter(90, "Header", "Відправка АT команд");
            builder.AddComponentParameter(91, "ChildContent", new RenderFragment(BuildModemCommandsContent));
            builder.CloseComponent();

            builder.CloseElement();
            }

        private void BuildModemCommandsContent(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-wrapper");
            builder.OpenComponent<ModemCommandSender>(2);
            builder.CloseComponent();
            builder.CloseElement();
            }

        /// <summary>
        /// The check box toggles DeviceSettings.UseNfcReader. NfcDevice below is rendered without
        /// parameters, whatever the check box holds.
        /// </summary>
        private void BuildNfcContent(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "two-column-grid");
            builder.AddMarkupContent(4, "<div>Використовувати NFC зчитувач:</div>");
            builder.OpenComponent<CheckBox>(5);
            builder.AddComponentParameter(6, "IsChecked", DeviceSettings.UseNfcReader);
            builder.AddComponentParameter(7, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => DeviceSettings.UseNfcReader = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(8, "<div class=\"separator-line\"></div>");
            builder.OpenComponent<NfcDevice>(9);
            builder.CloseComponent();

            builder.CloseElement();
            }

        /// <summary>
        /// The layout nests content-wrapper, pos-config and pos-connection-params. The two
        /// CloseElement calls after the conditional blocks close pos-connection-params and then
        /// pos-config.
        /// </summary>
        private void BuildPosContent(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pos-config");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "two-column-grid");
            builder.AddMarkupContent(6, "<div>Використовувати POS термінал:</div>");
            builder.OpenComponent<CheckBox>(7);
            builder.AddComponentParameter(8, "IsChecked", DeviceSettings.UsePosTerminal);
            builder.AddComponentParameter(9, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => DeviceSettings.UsePosTerminal = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pos-connection-params");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "two-column-grid");
            builder.AddMarkupContent(14, "<div>Оберіть POS: </div>");
            builder.OpenComponent<SelectBox<string>>(15);
            builder.AddComponentParameter(16, "Items", PosTypes);
            builder.AddComponentParameter(17, "Value", DeviceSettings.PosType);
            builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => DeviceSettings.PosType = value));
            builder.CloseComponent();
            builder.CloseElement();

            // The connection-type row appears only for models listed in PosWithConnetictionType.
            if (HasPosConnectionType)
                {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "two-column-grid");
                builder.AddMarkupContent(21, "<div>Тип з'єднання з POS: </div>");
                builder.OpenComponent<SelectBox<string>>(22);
                builder.AddComponentParameter(23, "Items", PosConnectionTypes);
                builder.AddComponentParameter(24, "Value", DeviceSettings.PosConnectionType);
                builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => DeviceSettings.PosConnectionType = value));
                builder.CloseComponent();
                builder.CloseElement();
                }

            // The IP and port rows need both conditions: a model with a connection type, and Tcp
            // chosen. Example: WoyousaImba with Tcp shows them, while DSMECR311 never does,
            // whatever PosConnectionType holds.
            if (HasPosConnectionType && DeviceSettings.PosConnectionType == Garvifen.BusinessObjects.Devices.ConnectionType.Tcp.ToString())
                {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "two-column-grid");
                builder.AddMarkupContent(28, "<div>IP адреса: </div>");
                builder.OpenComponent<ExtTextBox>(29);
                builder.AddComponentParameter(30, "Tag", "IP адреса:");
                builder.AddComponentParameter(31, "LabelText", "IP адреса:");
                builder.AddComponentParameter(32, "IsTextBinding", true);
                builder.AddComponentParameter(33, "CompleteMask", "^(\\b25[0-5]|\\b2[0-4][0-9]|\\b[01]?[0-9][0-9]?)(\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)){3}$");
                builder.AddComponentParameter(34, "CueText", "192.168.0.2");
                builder.AddComponentParameter(35, "KeyboardType", KeyboardType.IpAddress);
                builder.AddComponentParameter(36, "MaxChars", (int?)5);
                builder.AddComponentParameter(37, "ContainerClass", "ip-input");
                builder.AddComponentParameter(38, "EnableHorizontalAutoscroll", true);
                builder.AddComponentParameter(39, "NeedOpenKeyboard", true);
                builder.AddComponentParameter(40, "SetValueOnOpen", false);
                builder.AddComponentParameter(41, "HighlightIsActive", true);
                builder.AddComponentParameter(42, "IsActive", true);
                builder.AddComponentParameter(43, "Text", DeviceSettings.PosIpAddress);
                builder.AddComponentParameter(44, "TextChanged", EventCallback.Factory.Create<string>(this, value => DeviceSettings.PosIpAddress = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "two-column-grid");
                builder.AddMarkupContent(47, "<div>Порт: </div>");
                builder.OpenComponent<ExtTextBox>(48);
                builder.AddComponentParameter(49, "Tag", "Порт:");
                builder.AddComponentParameter(50, "LabelText", "Порт:");
                builder.AddComponentParameter(51, "IsTextBinding", true);
                // One to six digits when complete and zero to six while typing. The port is kept
                // as the typed string in DeviceSettings.PosIpPort, with no conversion to a number.
                builder.AddComponentParameter(52, "CompleteMask", "^\\d{1,6}$");
                builder.AddComponentParameter(53, "ProcessMask", "^\\d{0,6}$");
                builder.AddComponentParameter(54, "FullMask", "^\\d{6}$");
                builder.AddComponentParameter(55, "KeyboardType", KeyboardType.Numeric);
                builder.AddComponentParameter(56, "MaxChars", (int?)5);
                builder.AddComponentParameter(57, "ContainerClass", "port-input");
                builder.AddComponentParameter(58, "EnableHorizontalAutoscroll", true);
                builder.AddComponentParameter(59, "NeedOpenKeyboard", true);
                builder.AddComponentParameter(60, "SetValueOnOpen", false);
                builder.AddComponentParameter(61, "HighlightIsActive", true);
                builder.AddComponentParameter(62, "IsActive", true);
                builder.AddComponentParameter(63, "Text", DeviceSettings.PosIpPort);
                builder.AddComponentParameter(64, "TextChanged", EventCallback.Factory.Create<string>(this, value => DeviceSettings.PosIpPort = value));
                builder.CloseComponent();
                builder.CloseElement();
                }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(65, "<div class=\"separator-line\"></div>");
            // The POS device component is rendered without parameters below the separator, whether
            // or not a POS terminal is in use.
            builder.OpenComponent<PosDevice>(66);
            builder.CloseComponent();

            builder.CloseElement();
            }

        /// <summary>
        /// The enable check box and the connection-type select are always shown. Below them, the
        /// Com choice shows the port and baud-rate selects, and any other type shows IP, port and
        /// the kiosk's own address.
        /// </summary>
        private void BuildCashDeskContent(RenderTreeBuilder builder)
            {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-wrapper cash-desk");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "two-column-grid");
            builder.AddMarkupContent(4, "<div>Увікнути роботу з КСО:</div>");
            builder.OpenComponent<CheckBox>(5);
            builder.AddComponentParameter(6, "IsChecked", CashDeskSettings.EnableCashDesk);
            builder.AddComponentParameter(7, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => CashDeskSettings.EnableCashDesk = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(8, "<div class=\"separator-line\"></div>");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "two-column-grid");
            builder.AddMarkupContent(11, "<div>Тип з'єднання з КСО: </div>");
            builder.OpenComponent<SelectBox<CashDeskConnectionType>>(12);
            builder.AddComponentParameter(13, "Items", CashDeskConnectionTypes);
            builder.AddComponentParameter(14, "Value", CashDeskSettings.ConnectionType);
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<CashDeskConnectionType>(this, value => CashDeskSettings.ConnectionType = value));
            builder.CloseComponent();
            builder.CloseElement();

            // The two branches use separate sequence ranges, 16 to 29 and 30 to 81, so switching
            // the type makes Blazor replace the block rather than patch one layout into the other.
            if (CashDeskSettings.ConnectionType == CashDeskConnectionType.ComPort)
                {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "two-column-grid-auto");

                builder.OpenElement(18, "div");
                builder.AddMarkupContent(19, "<div>COM-порт: </div>");
                builder.OpenComponent<SelectBox<string>>(20);
                // CashDeskComPorts re-reads the system ports each time this branch renders.
                builder.AddComponentParameter(21, "Items", CashDeskComPorts);
                builder.AddComponentParameter(22, "Value", CashDeskSettings.ComPort);
                builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CashDeskSettings.ComPort = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(24, "div");
                builder.AddMarkupContent(25, "<div>Швидкість COM-порту: </div>");
                builder.OpenComponent<SelectBox<int>>(26);
                // Five fixed rates, from 9600 to 115200.
                builder.AddComponentParameter(27, "Items", CashDeskBaudRates);
                builder.AddComponentParameter(28, "Value", CashDeskSettings.BaudRate);
                builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<int>(this, value => CashDeskSettings.BaudRate = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                }
            else
                {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "two-column-grid-auto");

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class");
                builder.AddMarkupContent(34, "<div>IP адреса: </div>");
                builder.OpenComponent<ExtTextBox>(35);
                builder.AddComponentParameter(36, "Tag", "IP адреса:");
                builder.AddComponentParameter(37, "LabelText", "IP адреса:");
                builder.AddComponentParameter(38, "IsTextBinding", true);
                builder.AddComponentParameter(39, "CompleteMask", "^(\\b25[0-5]|\\b2[0-4][0-9]|\\b[01]?[0-9][0-9]?)(\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)){3}$");
                builder.AddComponentParameter(40, "CueText", "192.168.0.50");
                builder.AddComponentParameter(41, "KeyboardType", KeyboardType.IpAddress);
                builder.AddComponentParameter(42, "MaxChars", (int?)5);
                builder.AddComponentParameter(43, "ContainerClass", "ip-input");
                builder.AddComponentParameter(44, "EnableHorizontalAutoscroll", true);
                builder.AddComponentParameter(45, "NeedOpenKeyboard", true);
                builder.AddComponentParameter(46, "SetValueOnOpen", false);
                builder.AddComponentParameter(47, "HighlightIsActive", true);
                builder.AddComponentParameter(48, "IsActive", true);
                builder.AddComponentParameter(49, "Text", CashDeskSettings.IpAddress);
                builder.AddComponentParameter(50, "TextChanged", EventCallback.Factory.Create<string>(this, value => CashDeskSettings.IpAddress = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class");
                builder.AddMarkupContent(53, "<div>Порт: </div>");
                builder.OpenComponent<ExtTextBox>(54);
                builder.AddComponentParameter(55, "Tag", "Порт:");
                builder.AddComponentParameter(56, "LabelText", "Порт:");
                builder.AddComponentParameter(57, "IsTextBinding", true);
                builder.AddComponentParameter(58, "CompleteMask", "^\\d{1,6}$");
                builder.AddComponentParameter(59, "ProcessMask", "^\\d{0,6}$");
                builder.AddComponentParameter(60, "FullMask", "^\\d{6}$");
                builder.AddComponentParameter(61, "KeyboardType", KeyboardType.Numeric);
                builder.AddComponentParameter(62, "MaxChars", (int?)5);
                builder.AddComponentParameter(63, "ContainerClass", "port-input");
                builder.AddComponentParameter(64, "EnableHorizontalAutoscroll", true);
                builder.AddComponentParameter(65, "NeedOpenKeyboard", true);
                builder.AddComponentParameter(66, "SetValueOnOpen", false);
                builder.AddComponentParameter(67, "HighlightIsActive", true);
                builder.AddComponentParameter(68, "IsActive", true);
                // Unlike the POS port, this TCP port is an int. IntConverters formats it as a
                // decimal string and parses the edited text back.
                builder.AddComponentParameter(69, "Text", IntConverters.ToString(CashDeskSettings.TcpPort, "D"));
                builder.AddComponentParameter(70, "TextChanged", EventCallback.Factory.Create<string>(this, val => CashDeskSettings.TcpPort = IntConverters.FromString(val)));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                // Shows the address taken at initialization or at the last button press, or the
                // fallback text when it is null. The button copies it into
                // CashDeskSettings.IpAddress through OnUseLocalIpAsync.
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "local-ip");
                builder.OpenElement(73, "div");
                builder.AddMarkupContent(74, "Поточна IP адреса кіоску: ");
                builder.OpenElement(75, "b");
                builder.AddContent(76, LocalIpAddress ?? "не визначено");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<Button>(77);
                builder.AddComponentParameter(78, "Text", "Вставити поточну IP");
                builder.AddComponentParameter(79, "CssClass", "local-ip-btn");
                // Disabled while no address is known. Pressing the button re-reads the address
                // first, so the copied value can differ from the one shown.
                builder.AddComponentParameter(80, "Disabled", LocalIpAddress == null);
                builder.AddComponentParameter(81, "OnClickAction", EventCallback.Factory.Create(this, OnUseLocalIpAsync));
                builder.CloseComponent();
                builder.CloseElement();
                }

            builder.CloseElement();
            }
        }
    }
