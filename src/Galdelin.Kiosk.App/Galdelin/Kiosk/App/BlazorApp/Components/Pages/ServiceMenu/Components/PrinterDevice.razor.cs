/*
 * Shows one receipt printer as a coloured card with its name, status and three service buttons,
 * and runs test prints or a reinitialisation on that printer. OnInitialized subscribes UpdateState
 * to the printer's state, so the cached name and status strings are rebuilt each time the printer
 * reports a change, and BuildRenderTree only reads those cached values. Each button handler checks
 * its own disabled flag and disables all three buttons at once. It then does the printer work in a
 * background task and re-enables the buttons in a finally block, so only one operation per card
 * runs at a time. Both test prints use PrintTerminalInfo for their header.
 */
using System;
using System.ComponentModel;

using Interfaces.Printers.Enum;

using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    using static System.Environment;
    using System.Threading.Tasks;
    using Galdelin.Kiosk.App.BlazorApp.Components.Base;
    using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
    using Galdelin.Kiosk.App.BlazorApp.Helpers;
    using Galdelin.Kiosk.Common;
    using Galdelin.Kiosk.Data.Enums;
    using global::Interfaces.Printers;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;

    /// <summary>
    /// Represents a printer device component.
    /// </summary>
    public class PrinterDevice : BaseComponent
    {
        /// <summary>
        /// Gets or sets the payments receiver.
        /// </summary>
        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; } = null!;

        /// <summary>
        /// Gets or sets the terminal id accessor.
        /// </summary>
        [Inject]
        public global::Interfaces.Certificates.ITerminalIdAccessor TerminalIdAccessor { get; set; } = null!;

        /// <summary>
        /// Gets or sets the kiosk Property Provider.
        /// </summary>
        [Inject]
        public Galdelin.Kiosk.Interfaces.Providers.IKioskPropertyProvider KioskPropertyProvider { get; set; } = null!;

        /// <summary>
        /// Gets or sets the printer.
        /// </summary>
        [Parameter]
        public IPrinter Printer { get; set; } = null!;

        // Кешовані рядки для відображення
        /// <summary>
        /// Gets or sets the name of the printer.
        /// </summary>
        public string? PrinterName { get; set; }

        /// <summary>
        /// Gets or sets the status of the printer.
        /// </summary>
        public string? PrinterStatus { get; set; }

        // Кнопки
        /// <summary>
        /// Gets a value indicating whether the QR test is disabled.
        /// </summary>
        public bool QrTestDisabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the test is disabled.
        /// </summary>
        public bool TestDisabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the reinit is disabled.
        /// </summary>
        public bool ReinitDisabled { get; private set; }

        /// <summary>
        /// OnInitialized lifecycle event handler.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Printer is already assigned here because Blazor sets parameters before
            // OnInitialized, so the subscription is made on the card's actual printer.
            this.SubscribeState((INotifyPropertyChanged)Printer, this.UpdateState);
            // Calling UpdateState directly fills the cached strings for the first render instead
            // of waiting for the first state notification.
            this.UpdateState();
        }

        /// <summary>
        /// Updates the state of the printer device component.
        /// </summary>
        protected void UpdateState()
        {
            // An exception from the printer or the receiver is logged, and any value not yet
            // reached keeps its previous content, so a failing printer still renders what was last
            // cached.
            try
            {
                // формуємо кеш-рядки
                this.PrinterName = $"{Printer.ManufacturerName ?? "Невідомо"} {Printer.ModelName ?? "Невідомо"} " +
                                   $"({Printer.PortName ?? "Невідомо"})";
                this.PrinterStatus = Printer.PrinterStateDesc;

                // Both test buttons follow the receiver's CanTestPrint and stay disabled while an
                // operation on this card runs. ReinitDisabled is not touched here and changes only
                // through SetButtonsState.
                this.QrTestDisabled = this.ReinitDisabled || !this.PaymentsReceiver.CanTestPrint;
                this.TestDisabled = this.ReinitDisabled || !this.PaymentsReceiver.CanTestPrint;
                // The re-render goes through StateHasChangedOnUi, the same route SetButtonsState
                // uses from the background tasks.
                this.StateHasChangedOnUi();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, null);
            }
        }

        /// <summary>
        /// Gets the background class based on the printer state.
        /// </summary>
        /// <returns>The background class.</returns>
        public string GetBackground()
        {
            // A null printer and any state other than Online both map to error-status. Only Online
            // gives the online class, which BuildRenderTree adds next to printer-device.
            if (this.Printer == null)
            {
                return "error-status";
            }

            return this.Printer.PrinterState switch
            {
                PrinterState.Online => "online",
                _ => "error-status",
            };
        }

        /// <summary>
        /// Handles the click event for reinitializing the printer.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task OnReinitPrinterClickAsync()
        {
            // This guard drops clicks while another operation on this card is running, because
            // SetButtonsState(true) sets all three flags together.
            if (this.ReinitDisabled)
            {
                return;
            }

            this.SetButtonsState(true);

            // The task is started and not awaited, so the click handler returns at once. Any
            // exception is handled inside the task itself.
            _ = Task.Run(async () =>
            {
                try
                {
                    if (this.Printer is { } printer)
                    {
                        // Close, Open and Init run in this order on the same printer. If one step
                        // throws, the later steps are skipped and only the message is logged.
                        printer.Close();
                        printer.Open();
                        printer.Init();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message);
                }
                finally
                {
                    // This runs whether or not the sequence succeeded, so the buttons are
                    // re-enabled however the task ends.
                    this.SetButtonsState(false);
                }
            });
        }

        /// <summary>
        /// Handles the click event for printing test barcodes.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task OnTestPrintBarcodesClickAsync()
        {
            // This handler checks QrTestDisabled, the flag of the QR Test button it is wired to,
            // while all three flags are set together below.
            if (this.QrTestDisabled)
            {
                return;
            }

            this.SetButtonsState(true);

            _ = Task.Run(async () =>
            {
                try
                {
                    if (Printer is { } printer)
                    {
                        try
                        {
                            this.SetButtonsState(true);

                            // Printing goes ahead only when the printer reports Online. Otherwise
                            // the state is logged, and the return still passes through the outer
                            // finally, which re-enables the buttons.
                            if (printer.PrinterState != PrinterState.Online)
                            {
                                Logger.LogInformation(
                                    "Тестовий друк неможливий, стан принтеру {0}",
                                    printer.PrinterState);
                                return;
                            }

                            Logger.LogInformation("Розпочато тестовий друк баркодів.");

                            // The printout runs in this order: a blank line, the terminal header,
                            // a labelled barcode and a labelled QR code, each code followed by a
                            // newline, then a full paper cut.
                            printer.PrintText(Environment.NewLine, lineFeed: true);

                            this.PrintTerminalInfo(printer);

                            printer.PrintText("Test barcode: 12345678", lineFeed: true);
                            printer.PrintText(Environment.NewLine, lineFeed: true);
                            printer.PrintBarcode("12345678");
                            printer.PrintText(Environment.NewLine, lineFeed: true);

                            printer.PrintText("Test QR code: https://kiosk-test.example", lineFeed: true);
                            printer.PrintText(Environment.NewLine, lineFeed: true);
                            printer.PrintQrCode("https://kiosk-test.example");
                            printer.PrintText(Environment.NewLine, lineFeed: true);

                            Logger.LogInformation("Відрізання паперу (Друк буфера при друку картинкою).");
                            printer.FullCuttingPaper();

                            // The one-second wait after the cut keeps the buttons disabled that
                            // much longer before the finally block re-enables them.
                            await Task.Delay(1000);

                            Logger.LogInformation("Завершено тестовий друк баркодів.");
                        }
                        catch (Exception ex)
                        {
                            // Printer errors are caught here, inside the outer try, so the outer
                            // finally still re-enables the buttons.
                            Logger.LogError(ex, ex.Message);
                        }
                    }
                }
                finally
                {
                    this.SetButtonsState(false);
                }
            });
        }

        /// <summary>
        /// Handles the click event for printing a test page.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task OnTestPrintClickAsync()
        {
            if (this.TestDisabled)
            {
                return;
            }

            this.SetButtonsState(true);

            _ = Task.Run(async () =>
            {
                try
                {
                    if (Printer is { } printer)
                    {
                        // This is the same Online check as in the barcode test, and an early
                        // return here still reaches the finally below.
                        if (printer.PrinterState != PrinterState.Online)
                        {
                            Logger.LogInformation("Тестовий друк неможливий, принтер не в мережі.");
                            return;
                        }

                        Logger.LogInformation("Розпочато тестовий друк.");

                        printer.PrintText(Environment.NewLine, lineFeed: true);

                        this.PrintTerminalInfo(printer);

                        // The sample covers upper and lower case Latin and Cyrillic alphabets,
                        // digits, a separator line of equals signs, and one long paragraph for
                        // checking how text wraps at the paper width. Lines are separated with CR
                        // LF.
                        printer.PrintText(
                            "ABCDEFGHIJ\r\nKLMNOPQRST\r\nUVWXYZ\r\n\r\n" +
                            "abcdefghij\r\nklmnopqrst\r\nuvwxyz\r\n\r\n" +
                            "1234567890\r\n\r\n" +
                            "АБВГДЕЄЖЗИ\r\nІЇЙКЛМНОПР\r\nСТУФХЦЧШЩЮ\r\nЯЬ\r\n\r\n" +
                            "абвгдеєжзи\r\nіїйклмнопр\r\nстуфхцчшщю\r\nяь\r\n\r\n" +
                            "================================================\r\n" +
                            "Це дуже довгий рядок тексту, створений спеціально для тестування переносу тексту на " +
                            "термопринтері, щоб побачити, чи коректно працює перенос рядків та чи немає проблем з " +
                            "відступами від країв паперу. Будь ласка, перевірте, чи текст друкується правильно по " +
                            "всій ширині.\r\n",
                            true);

                        Logger.LogInformation("Відрізання паперу (Друк буфера при друку картинкою).");
                        printer.FullCuttingPaper();

                        // As in the barcode test, the wait keeps the buttons disabled for one
                        // second after the cut.
                        await Task.Delay(1000);

                        Logger.LogInformation("Завершено тестовий друк.");
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the barcode test, only the exception message is logged here, without
                    // the exception object.
                    Logger.LogError(ex.Message);
                }
                finally
                {
                    this.SetButtonsState(false);
                }
            });
        }

        /// <summary>
        /// Prints the terminal information using the specified printer.
        /// </summary>
        /// <param name="printer">The printer to use for printing.</param>
        private void PrintTerminalInfo(IPrinter printer)
        {
            // 1) ID терміналу з сертифіката
            var terminalId = -1;
            try
            {
                // A null TerminalId and a failing accessor both leave -1, so the header line then
                // carries -1 and the print continues.
                terminalId = this.TerminalIdAccessor.TerminalId ?? -1;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }

            // 2) Локація з налаштувань
            var location = string.Empty;
            try
            {
                // If reading the location fails, location stays empty and its line is skipped
                // below, while the rest of the header still prints.
                location = this.KioskPropertyProvider.GetString(KioskPropertyKeys.TerminalLocationName);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }

            // 3) Формуємо і друкуємо
            printer.PrintText($"Термінал №{terminalId}", lineFeed: true);
            // An empty or whitespace-only location is not printed, so the header then has two
            // lines instead of three.
            if (!string.IsNullOrWhiteSpace(location))
            {
                printer.PrintText(location, lineFeed: true);
            }

            // The time is local, in day.month.year hour:minute:second form on a 24-hour clock. The
            // closing newline after it is the only call in this file that passes printGraph false.
            printer.PrintText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), lineFeed: true);
            printer.PrintText(NewLine, lineFeed: false);
        }

        /// <summary>
        /// Sets the state of the buttons.
        /// </summary>
        /// <param name="disabled">A value indicating whether the buttons should be disabled.</param>
        protected void SetButtonsState(bool disabled)
        {
            // All three flags move together, which lets each click guard block every other
            // operation while one is in progress.
            this.QrTestDisabled = disabled;
            this.TestDisabled = disabled;
            this.ReinitDisabled = disabled;
            this.StateHasChangedOnUi();
        }

        /// <summary>
        /// Builds the markup of the printer device.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a printer nothing is rendered, not even the outer div.
            if (this.Printer == null)
            {
                return;
            }

            // Sequence numbers are fixed literals because Blazor diffs render trees by them. Each
            // call site must keep its own unique number, so new elements need new numbers rather
            // than a renumbering.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("printer-device", new[] { this.GetBackground() }));

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "printer-data");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "translate-text name");
            builder.AddContent(6, this.PrinterName);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");
            builder.OpenElement(8, "dl");
            builder.AddAttribute(9, "class", "printer-device-data truncate");
            builder.OpenElement(10, "dt");
            // The status label goes through the Translate component with Uid -1 and the given
            // default text.
            builder.OpenComponent<Translate>(11);
            builder.AddComponentParameter(12, "Uid", -1);
            builder.AddComponentParameter(13, "DefaultValue", "Статус: ");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n");
            builder.OpenElement(15, "dd");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "translate-text");
            builder.AddContent(18, this.PrinterStatus);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "printer-btns");

            // Each Button gets its disabled flag and a callback created against this component, so
            // Blazor re-renders this card after the handler returns. The handlers themselves
            // return as soon as the background task starts.
            builder.OpenComponent<Button>(22);
            builder.AddComponentParameter(23, "Text", "QR Test");
            builder.AddComponentParameter(24, "CssClass", "printer-btn");
            builder.AddComponentParameter(25, "Disabled", this.QrTestDisabled);
            builder.AddComponentParameter(
                26,
                "OnClickAction",
                EventCallback.Factory.Create(this, this.OnTestPrintBarcodesClickAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\n");

            builder.OpenComponent<Button>(28);
            builder.AddComponentParameter(29, "Text", "Тест");
            builder.AddComponentParameter(30, "CssClass", "printer-btn");
            builder.AddComponentParameter(31, "Disabled", this.TestDisabled);
            builder.AddComponentParameter(
                32,
                "OnClickAction",
                EventCallback.Factory.Create(this, this.OnTestPrintClickAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(33, "\n");

            builder.OpenComponent<Button>(34);
            builder.AddComponentParameter(35, "Text", "Реініціалізація");
            builder.AddComponentParameter(36, "CssClass", "printer-btn");
            builder.AddComponentParameter(37, "Disabled", this.ReinitDisabled);
            builder.AddComponentParameter(
                38,
                "OnClickAction",
                EventCallback.Factory.Create(this, this.OnReinitPrinterClickAsync));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
