/*
 * Turns each configured printer into a PrinterData entry that carries the option lists the printer
 * screen offers (ports, types, installed names, font sizes, margins). It tells the parent which
 * entry is chosen through PrinterChanged. Initialization first subscribes Refresh to the
 * configured printers and then loads. Every load rebuilds the entries and selects the first one. A
 * click marks only the clicked entry active. The option lists are computed again on every property
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Utilities.Runtime;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.Printers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.PrinterSettings
{
    public partial class PrinterItemsList : BaseComponent
    {
        [Inject]
        public SettingsConfig.SettingsManager SettingsManager { get; set; }

        [Parameter]
        public PrinterData Printer { get; set; }

        [Parameter]
        public EventCallback<PrinterData> PrinterChanged { get; set; }

        public SettingsConfig.Settings Settings => SettingsManager.Settings;

        public List<PrinterData> Printers { get; set; } = [];

        public SettingsConfig.Sections.PrintersSettings PrintersSettings => Settings.PrintersSettings;

        /// <summary>
        /// "Auto" and "USB" always come first, followed by whatever serial port names the system
        /// reports at the moment of the read.
        /// </summary>
        public List<string> PrinterPorts => ["Auto", "USB", .. System.IO.Ports.SerialPort.GetPortNames()];

        public List<string> PrinterTypes
        {
            get
            {
                var list = System.Enum.GetNames(typeof(PrinterType)).ToList();

                // Off Windows, every enum name found in _winPrinters is removed, so
                // PrinterType.Windows cannot be offered there.
                if (!RuntimeHelper.IsWindows)
                {
                    list.RemoveAll(x => _winPrinters.Contains(x));
                }

                return list;
            }
        }

        public List<string> PrinterNames
        {
            get
            {
                // The provider is resolved on every read, and this happens once per printer during
                // a load. If nothing is resolved, the result is an empty list.
                var installedPrintersProvider = Galdelin.Kiosk.Utilities.Common.DI.DependencyManager.Resolve<global::Interfaces.Printers.IInstalledPrinterProvider>();

                return installedPrintersProvider?.AvailablePrinters.Select(x => x.Name).ToList() ?? [];
            }
        }

        public List<int> PrinterCharSize => [6, 7, 8, 10, 12, 14, 16, 18, 20];
        public List<int> PrinterMarginLeft => [0, 5, 10, 15, 20, 30, 40, 50];
        public List<int> PrinterMarginRight => [0, 5, 10, 15, 20, 30, 40, 50];

        /// <summary>
        /// Holds the type names that are only offered on Windows. PrinterTypes checks against this
        /// set.
        /// </summary>
        private readonly HashSet<string> _winPrinters = [PrinterType.Windows.ToString()];

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            Bind();
            await LoadPrinters();
        }

        protected void Bind()
        {
            SubscribeState(PrintersSettings.Printers, Refresh);
        }

        public void Refresh()
        {
            LoadPrinters().RunSync();
        }

        /// <summary>
        /// Clears and refills the same Printers list that the markup iterates over. Each entry gets
        /// new PrinterData objects, so the previous active flag is lost and the first printer
        /// becomes the selection.
        /// </summary>
        private async Task LoadPrinters()
        {
            Printers.Clear();

            foreach (var printer in PrintersSettings.Printers)
            {
                Printers.Add(new PrinterData
                {
                    PrinterSettings = printer,
                    PrinterPorts = PrinterPorts,
                    PrinterTypes = PrinterTypes,
                    PrinterNames = PrinterNames,
                    PrinterCharSize = PrinterCharSize,
                    PrinterMarginLeft = PrinterMarginLeft,
                    PrinterMarginRight = PrinterMarginRight
                });
            }

            // With no configured printers, nothing is selected, PrinterChanged is not raised, and
            // Printer keeps its old value.
            var first = Printers.FirstOrDefault();

            if (first != null)
            {
                await SetCurrent(first);
            }
        }

        /// <summary>
        /// The comparison is by reference, so exactly one entry, the clicked instance, stays
        /// active.
        /// </summary>
        private async Task OnSelectAsync(PrinterData args)
        {
            foreach (var printer in Printers)
            {
                printer.IsActive = ReferenceEquals(printer, args);
            }

            await SetCurrent(args);
        }

        /// <summary>
        /// Setting IsActive here covers the load path, where no deselect loop has run.
        /// </summary>
        private async Task SetCurrent(PrinterData printer)
        {
            printer.IsActive = true;
            Printer = printer;

            await PrinterChanged.SafeInvokeAsync(printer);
        }
    }
}
