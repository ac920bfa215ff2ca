/*
 * Creates and opens the printers configured in the kiosk settings. SearchPrinters walks the
 * configured printer entries, and GetPrinterBySettings skips empty ones. GetPrinter finds a class
 * in this assembly named after the printer type, builds it and opens it, and ApplySettings then
 * copies the configured options onto it. Once the enumeration has been run to its end, SearchEnded
 * is raised through the synchronization context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Galdelin.Kiosk.Devices.Printers.Printers.CrossPlatform.Windows;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Galdelin.Kiosk.Modules.SettingsConfig;
using SettingsConfig;
using Galdelin.Kiosk.Utilities;
using Garvifen.BusinessObjects.Printers;
using PrintersManager.Printers.Other;
using Serilog;
using ILogger = Serilog.ILogger;

namespace PrintersManager
{
    public class PrinterFactory : IPrinterFactory
    {
        #region Events

        public event EventHandler SearchEnded;

        #endregion Events

        #region Fields

        protected readonly ILogger Logger = Serilog.Log.ForContext<PrinterFactory>();

        protected readonly SettingsManager SettingsManager;

        #endregion Fields

        #region Properties

        protected Settings Settings => SettingsManager.Settings;

        #endregion Properties

        public PrinterFactory(SettingsManager settingsManager)
        {
            SettingsManager = settingsManager;
        }

        #region Methods
        /// <summary>
        /// Candidates are the non-abstract types in the executing assembly that implement IPrinter
        /// and have exactly the enum value's name. WindowsPrinter itself is built with printerName,
        /// its subclasses with no arguments and every other type with the port. The first candidate
        /// that builds and opens is returned. A PrinterException logs its status code and moves on
        /// to the next candidate; other exceptions log their whole inner-exception chain. Returns
        /// null when no candidate works.
        /// </summary>
        protected IPrinter GetPrinter(PrinterType printerType, string port = null, string printerName = null)
        {
            try
            {
                var printerTypes = from type in Assembly.GetExecutingAssembly().GetTypes()
                                   where type.GetInterfaces().Contains(typeof(IPrinter))
                                       && !type.IsAbstract
                                       && type.Name == printerType.ToString()
                                   select type;

                foreach (var type in printerTypes)
                {
                    try
                    {
                        Logger.Information("Поиск принтера...{0}", printerType);

                        
                        IPrinter printer;
                        if (type == typeof(WindowsPrinter))
                            printer = Activator.CreateInstance(type, printerName) as IPrinter;
                        else if (type.IsSubclassOf(typeof(WindowsPrinter)))
                            printer = Activator.CreateInstance(type) as IPrinter;
                        else
                            printer = Activator.CreateInstance(type, port) as IPrinter;

                        if (printer == null)
                        {
                            Logger.Information("Принтер {0} не найден", type.Name);
                            continue;
                        }

                        printer.Open();
                        Logger.Information("Принтер найден. Производитель: {0}. Модель: {1}. Серийный номер: {2}. Версия встроенного ПО: {3}. Подключен на {4}", printer.ManufacturerName, printer.ModelName, printer.SerialNumber, printer.FirmwareVersion, printer.PortName);
                        return printer;
                    }
                    catch (PrinterException ex)
                    {
                        Logger.Information("Принтер {0} не найден ({1})", type.Name, ex.StatusCode);
                    }
                    catch (Exception ex)
                    {
                        var exeption = ex;
                        while (exeption != null)
                        {
                            Logger.Information(exeption, exeption.Message);
                            exeption = exeption.InnerException;
                        }
                        Logger.Information("Ошибка при определении принтера {0} ({1})", type.Name, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures while listing the assembly's types, so the method returns null
                // instead of throwing.
                Logger.Error(ex, "Ошибка при определении принтеров");
            }
            return null;
        }
        /// <summary>
        /// Применить настройки принтера
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="settings"></param>
        private void ApplySettings(IPrinter printer, PrinterTypeSettings settings)
        {
            // With no settings, the printer keeps its own defaults.
            if (settings == null)
                return;
            printer.CuttAfterPrint = settings.CutAfterPrint;
            printer.PrinterTextAsImage = settings.PrintAsImage;
            printer.CheckStatus = settings.CheckStatus;
            printer.FontSettings.CharSize = settings.CharSize;
            printer.BarcodeType = settings.BarcodeType;
            printer.PrinterMarginLeft = settings.PrinterMarginLeft;
            printer.PrinterMarginRight = settings.PrinterMarginRight;


            // UseCommands and the encoding are applied only to an exact WindowsPrinter, not its
            // subclasses. An encoding name that Encoding.GetEncoding does not know is logged and the
            // printer keeps its default encoding.
            if (printer is WindowsPrinter && !printer.GetType().IsSubclassOf(typeof(WindowsPrinter)))
            {
                ((IWindowsPrinter)printer).UseCommands = settings.UseCommands;
                if (!string.IsNullOrEmpty(settings.Encoding))
                {
                    try
                    {
                        printer.DefaultEncoding = Encoding.GetEncoding(settings.Encoding);
                    }
                    catch (ArgumentException ex)
                    {
                        Logger.Warning(ex, "Неизвестная кодировка {0}", settings.Encoding);
                    }
                }
            }
        }

        /// <summary>
        /// This is an iterator, so printers are created and opened only as the caller enumerates.
        /// SearchEnded is posted only after the whole sequence has been consumed, so a caller that
        /// stops early, for example with First(), never receives it.
        /// </summary>
        public IEnumerable<IPrinter> SearchPrinters()
        {
            Logger.Debug("Определение принтеров...");

            foreach (var currentSettings in Settings.PrintersSettings.Printers)
            {
                var printer = GetPrinterBySettings(currentSettings);
                if (printer != null)
                    yield return printer;
            }

            // The operation captures the current synchronization context here, so the handler runs
            // on that context rather than inside the enumeration.
            var asyncOp = AsyncOperationManager.CreateOperation(null);
            asyncOp.Post(SearchCompletedCallback, null);
        }

        void SearchCompletedCallback(object sender)
        {
            // Raised with a null sender and empty event arguments.
            if (SearchEnded != null)
                SearchEnded(null, EventArgs.Empty);
        }

        IPrinter GetPrinterBySettings(PrinterTypeSettings settings = null)
        {
            // Missing settings or NoPrinter give null, which SearchPrinters skips.
            if (settings == null || settings.PrinterType == PrinterType.NoPrinter)
                return null;

            var printerType = settings.PrinterType;
            var portName = settings.PortName;
            var printerName = settings.Name;
            var currentPrinter = GetPrinter(printerType, portName, printerName);

            if (currentPrinter != null)
                ApplySettings(currentPrinter, settings);

            return currentPrinter;
        }
        #endregion  Methods

    }
}
