/*
 * Registers the receipt printers' services: the printer factory, which finds and opens the
 * configured printers, receipt printing (a new printer walk per receipt, as the class keeps the
 * receipt's state), receipt text, the installed-printer list and the print-queue cleaner. The drivers print in code pages 866 and 1251, which .NET has only once the code-pages
 * encoding provider is registered, so that is done here first.
 */
using System.Text;
using Galdelin.Kiosk.Devices.Printers.Manager;
using Galdelin.Kiosk.Interfaces.Printers;
using Interfaces.Printers;
using PrintersManager;
using PrintersManager.Printers.Other;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddPrinters(this IServiceCollection services)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return services
                .AddSingleton<IPrinterFactory, PrinterFactory>()
                .AddTransient<ICheckPrint, CheckPrint>()
                .AddTransient<IXmlCheckPrint, XmlCheckPrint>()
                .AddSingleton<IInstalledPrinterProvider, InstalledPrinterProvider>()
                .AddSingleton<IPrintQueueCleaner, PrintQueueCleaner>();
        }
    }
}
