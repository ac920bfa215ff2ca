using System.Net.Http.Json;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Printers;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Printers;
using Interfaces.Certificates;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Printers.Enum;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;
using ValidatorDevice;

namespace Galdelin.Kiosk.Tests;

/// <summary>
/// The kiosk of the flow tests, as its service engineer leaves it: the validator stand-in (CashCode,
/// on a pseudo-terminal) in kiosk.db's configuration, or none (the null validator), the serial
/// printer stand-in in the settings, the processing server stand-in (its files under the test's
/// root, the kiosk's content from there) knowing the kiosk's certificate; then the program's start,
/// ready once the payments receiver is. Each test runs on a pool thread, since the drivers and
/// printers take the synchronization context they are made on.
/// </summary>
internal sealed class FlowKiosk : IAsyncDisposable
{
    public ProcessingStandIn Server;
    public SerialPrinterStandIn Printer;
    public Device Validator;
    public WebApplication App;
    public string Url;
    public string ServerFiles;
    public byte[] Certificate;
    private int _kioskId;

    public SettingsConfig.Settings Settings => App.Services.GetRequiredService<SettingsManager>().Settings;
    public IPaymentsReceiver Receiver => App.Services.GetRequiredService<IPaymentsReceiver>();

    public async Task<Galdelin.Kiosk.Data.Model.Payments.Payment> StoredAsync(long id)
    {
        await using var context = App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        return await context.Payments.Include(p => p.Bills).AsNoTracking().SingleAsync(p => p.Id == id);
    }

    public async Task RegisterCertificateAsync() =>
        (await Server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={_kioskId}", Certificate)).EnsureSuccessStatusCode();

    /// <param name="validatorPort">The validator stand-in's port; null: the kiosk works without one.</param>
    /// <param name="setUp">What the test gives the kiosk and the server before the start.</param>
    public static async Task<FlowKiosk> StartAsync(int kioskId, string validatorPort, Func<FlowKiosk, Task> setUp = null, bool serverKnowsKiosk = true)
    {
        string root = TestPaths.NewRoot();
        var kiosk = new FlowKiosk { _kioskId = kioskId, Printer = new SerialPrinterStandIn(root), Url = TestPaths.FreeUrl(), ServerFiles = Path.Combine(root, "server") };
        try
        {
            if (validatorPort != null)
            {
                kiosk.Validator = Device.Create("cashcode");
                kiosk.Validator.Start(validatorPort);
            }
            kiosk.Server = await ProcessingStandIn.StartAsync("--files", kiosk.ServerFiles);
            kiosk.Certificate = CertificateStoreCollection.ImportKiosk(kioskId).RawData;
            if (serverKnowsKiosk)
                await kiosk.RegisterCertificateAsync();

            kiosk.App = Program.BuildApp([.. TestPaths.Args(root, kiosk.Url), $"--ApiOptions:Hosts:0={kiosk.Server.ApiUrl}",
                $"--KioskApplication:ContentUrl={kiosk.Server.Url}/files/content/"]);
            if (validatorPort != null)
            {
                var config = kiosk.App.Services.GetRequiredService<IDBSettingsConfig>();
                await config.AddToKioskConfigSettingsAsync(KioskConfigParameters.DeviceName, "CashCode");
                await config.AddToKioskConfigSettingsAsync(DeviceType.CashValidator.GetConfigParameter(KioskConfigParameters.DevicePort), validatorPort);
                kiosk.Settings.ValidatorSettings.AllowWorkWithOutValidator = false;
            }
            kiosk.Settings.PrintersSettings.Printers.Clear();
            kiosk.Settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Epson), Port = kiosk.Printer.Port, CutAfterPrint = true });
            if (setUp != null)
                await setUp(kiosk);

            // What the window's start runner does before the host starts: the loaders (the services'
            // parameters among them).
            foreach (var loader in kiosk.App.Services.GetServices<global::Interfaces.ILoader>())
                await loader.LoadAsync();
            await kiosk.App.StartAsync();
            await PaymentsStartTests.Until(() => Task.FromResult(kiosk.Receiver.State == PrState.PR_WAIT), "the receiver is ready once it has found the validator and the printer", 90);
            // The start looks for the validator once (the receiver counts as ready without it, as the
            // POS search's fault bit clears the validator's); a search that missed the stand-in is
            // made again, as the service menu's reinitialisation makes it.
            if (validatorPort != null && kiosk.Receiver.Validator == null)
            {
                await kiosk.Receiver.InitializeValidator();
                await PaymentsStartTests.Until(() => Task.FromResult(kiosk.Receiver.State == PrState.PR_WAIT), "the receiver is ready again", 30);
            }
            Assert.True(validatorPort == null || kiosk.Receiver.Validator != null, "the validator is found");
            return kiosk;
        }
        catch
        {
            // A kiosk that did not start leaves no stand-in behind.
            await kiosk.DisposeAsync();
            throw;
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (App != null)
            {
                var accessor = App.Services.GetRequiredService<ICertificateAccessor>();
                // The devices a flow switched on are the process's settings: off for the next one.
                (Settings.DeviceSettings.UsePosTerminal, Settings.DeviceSettings.UseNfcReader, Settings.CashDeskSettings.EnableCashDesk) = (false, false, false);
                await App.StopAsync();
                await App.DisposeAsync();
                CertificateStoreCollection.Clear(accessor);
            }
        }
        finally
        {
            Validator?.Dispose();
            Printer.Dispose();
            if (Server != null)
                await Server.DisposeAsync();
        }
    }
}
