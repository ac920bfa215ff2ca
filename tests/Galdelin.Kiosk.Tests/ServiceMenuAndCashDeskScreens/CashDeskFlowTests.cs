using System.Net.Http.Json;
using System.Text.Json;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.Printers;
using MediatR;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;

using PaymentMethodType = Galdelin.Kiosk.Data.Model.Payments.PaymentMethodType;
using PaymentMethod = Galdelin.Kiosk.Data.Enums.PaymentMethod;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

/// <summary>
/// A self-service cash desk's payment as its kiosk shows it: the kiosk set to the cash desk skin,
/// the shop's cash register (the cash desk stand-in) asks for a sum through the bridge, the
/// customer feeds notes into the validator stand-in, the payment closes by itself.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CashDeskFlowTests
{
    private const int KioskId = 4786;
    private const string Port = "/dev/ttyS93";

    [Fact]
    public Task Cash_register_asks_for_a_sum_the_customer_pays_it_in_notes_and_the_kiosk_shows_it_paid() => Task.Run(async () =>
    {
        int deskPort = new Uri(TestPaths.FreeUrl()).Port;
        // The process's settings, for this start only: the printer, the cash desk's link, the skin.
        SettingsManager manager = SettingsManagerContainer.SettingsManager;
        List<PrinterTypeSettings> printers = [.. manager.Settings.PrintersSettings.Printers];
        string skin = manager.Settings.UISettings.Skin;
        FlowKiosk kiosk = null;
        try
        {
            kiosk = await FlowKiosk.StartAsync(KioskId, Port, async kiosk =>
            {
                var settings = kiosk.Settings.CashDeskSettings;
                (settings.ConnectionType, settings.IpAddress, settings.TcpPort, settings.EnableCashDesk) = (CashDeskConnectionType.Tcp, "127.0.0.1", deskPort, true);
                // The back office's cash desk service (its logo a file the server serves), which the
                // kiosk's start fetches, having none yet.
                string logo = Path.Combine(kiosk.ServerFiles, "content", "logos", "31.png");
                Directory.CreateDirectory(Path.GetDirectoryName(logo));
                File.WriteAllText(logo, "Cash desk");
                var services = JsonDocument.Parse("""
                    {"ServicesInfo":[{"service":{"serviceId":31,"serviceName":"Cash desk","activated":true,"payMin":10,"payMax":5000,
                      "currency":{"currencyId":1,"currencyName":"UAH"},"group":{"groupId":31,"groupName":"Shop"},"groups":[{"groupId":31,"groupName":"Shop"}],
                      "provider":{"providerId":31,"activated":true},"serviceCategory":{"ServiceCategoryId":31,"ServiceCategoryName":"Shop"},
                      "servParams":[{"page_param_id":3100,"page_param_name":"EntryPage","varchar_value":"Receive/CashDesk"},
                        {"page_param_id":3101,"page_param_name":"CashDeskService","varchar_value":"1"},
                        {"page_param_id":3102,"page_param_name":"PaymentMethod","varchar_value":"QuavotraCashdesk"},
                        {"page_param_id":3103,"page_param_name":"SkipFinalPage","varchar_value":"true"},
                        {"page_param_id":3104,"page_param_type":3,"page_param_name":"LogoImage","multimedia":{"MultimediaId":31,"MultimediaCatalog":"logos","MultimediaName":"31.png"}}]},
                      "PayCommissions":[{"commId":3101,"serviceId":31,"PayMethodId":116,"amountFrom":0,"amountTo":100000}]}]}
                    """);
                (await kiosk.Server.Http.PostAsJsonAsync("/stub/back-office", services)).EnsureSuccessStatusCode();
                // As the server's syncs leave the kiosk: its skin, the cash desk method's type.
                await kiosk.App.Services.GetRequiredService<IMediator>().Send(new UpdateKioskProperty(KioskPropertyKeys.Skin, "CashDeskQuavotra"));
                await using var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
                context.PaymentMethodTypes.Add(new PaymentMethodType
                {
                    PayMethodId = PaymentMethod.QuavotraCashdesk.GetId(), PayMethodTypeId = (int)PaymentMethodTypes.CashDesk,
                    PaymentMethod = PaymentMethod.QuavotraCashdesk.GetId(),
                });
                await context.SaveChangesAsync();
            });

            await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
            await browser.WaitForTextAsync("Каса самообслуговування");
            for (int i = 0; i < 100 && !CashDeskLinkTests.Listening(deskPort); i++)
                await Task.Delay(100);

            // A sum under the service's minimum is refused; the one in range opens the cash page.
            string transaction = Guid.NewGuid().ToString();
            var answers = DeviceStandIns.CashDesk(deskPort, "GetStatus", $"StarveldeNix amount=5.00 transactionId={Guid.NewGuid()}",
                $"StarveldeNix amount=150.00 transactionId={transaction}");
            Assert.Equal(["0000", "1006", "0000"], answers.Select(a => (string)a["responseCode"]));
            await browser.WaitForTextAsync("ВНЕСІТЬ ГОТІВКУ");
            await browser.WaitForTextAsync("ЗАЛИШИЛОСЬ:150.00 грн");

            kiosk.Validator.Insert(100);
            kiosk.Validator.Insert(50);
            await browser.WaitForTextAsync("Гроші успішно зараховано");
            answers = DeviceStandIns.CashDesk(deskPort, $"GeveldeNixStatus transactionId={transaction}", "GetCashBalance");
            Assert.Equal(["0000", "0000"], answers.Select(a => (string)a["responseCode"]));
            Assert.Equal(("completed", "150.00"), ((string)answers[0]["params"]!["paymentState"], (string)answers[0]["params"]!["acceptedAmount"]));
            Assert.Equal("150.00", (string)answers[1]["params"]!["cashBalance"]);
        }
        finally
        {
            // kiosk.db is the process's: what this kiosk was given leaves with it.
            if (kiosk != null)
            {
                await using (var context = kiosk.App.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
                {
                    await context.KioskProperties.Where(p => p.Key == nameof(KioskPropertyKeys.Skin)).ExecuteDeleteAsync();
                    await context.PaymentMethodTypes.Where(t => t.PayMethodId == PaymentMethod.QuavotraCashdesk.GetId()).ExecuteDeleteAsync();
                    await context.ServiceParams.Where(p => p.ServiceId == 31).ExecuteDeleteAsync();
                    await context.Commissions.Where(c => c.ServiceId == 31).ExecuteDeleteAsync();
                    await context.ServicesXServiceGroups.Where(x => x.ServiceId == 31).ExecuteDeleteAsync();
                    await context.Services.Where(x => x.Id == 31).ExecuteDeleteAsync();
                    await context.ServiceGroups.Where(x => x.Id == 31).ExecuteDeleteAsync();
                    await context.Providers.Where(x => x.Id == 31).ExecuteDeleteAsync();
                }
                // The skin manager follows the settings until the host is disposed.
                await kiosk.DisposeAsync();
            }
            // The settings as read now (the skin's save may have reloaded them from their file).
            manager.Settings.PrintersSettings.Printers.Clear();
            foreach (PrinterTypeSettings setting in printers)
                manager.Settings.PrintersSettings.Printers.Add(setting);
            manager.Settings.UISettings.Skin = skin;
            manager.Save();
        }
    });
}
