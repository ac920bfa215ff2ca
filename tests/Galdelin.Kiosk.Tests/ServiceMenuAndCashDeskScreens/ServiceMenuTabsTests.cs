using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Network;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.Services;
using Interfaces.Certificates;
using MediatR;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

/// <summary>
/// The service menu's tabs, as an engineer the back office holds signs in with his password: the
/// devices tab with the card terminal on (the ECR stand-in over TCP/IP) and its network interfaces
/// (NetworkManager's links of .ci/network-host.sh), the settings tab, the main tab's kiosk
/// information, the certificate tab.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ServiceMenuTabsTests : IClassFixture<NetworkHostFixture>
{
    private const int KioskId = 4741;

    [Fact]
    public async Task Engineer_closes_the_pos_terminals_day_on_the_devices_tab()
    {
        var server = await ServerWithEngineerAsync();
        var (app, _) = await DeviceStandIns.StartKioskAsync(settings =>
        {
            var device = settings.DeviceSettings;
            device.UsePosTerminal = true;
            device.PosType = "";
            device.PosConnectionType = "TCP_IP";
            device.PosIpAddress = "127.0.0.1";
            device.PosIpPort = "2101";
        }, server);
        try
        {
            await using Browser browser = await SignInAsync(app);

            // A terminal not searched for yet (in this process) is searched for at the settings' address.
            await browser.TapTabAsync("Пристрої");
            await browser.WaitForAsync("/Статус: (ОК|Не знайдено)/.test(document.querySelector('.pos-info')?.innerText)", "the terminal's probe", 30);
            if (((string)await browser.EvalAsync("document.querySelector('.pos-info').innerText")).Contains("Не знайдено"))
                await browser.TapInAsync(".pos-btns", "Пошук");
            await browser.WaitForAsync("document.querySelector('.pos-info')?.innerText.includes('Статус: ОК')", "the terminal found", 30);
            await browser.TapInAsync(".pos-btns", "Звірка підсумків");
            await browser.WaitForTextAsync("Звірка пройшла успішно");
        }
        finally
        {
            var manager = app.Services.GetRequiredService<SettingsManager>();
            await DeviceStandIns.StopKioskAsync(app, server);
            // The tab saved the settings file, which the machine shares: the terminal goes off there too.
            manager.Settings.DeviceSettings.UsePosTerminal = false;
            manager.Save();
        }
    }

    [Fact]
    public async Task Engineer_sets_the_cassette_capacity_on_the_settings_tab_and_a_zero_is_not_taken()
    {
        var server = await ServerWithEngineerAsync();
        // The settings tab lists the window's monitors.
        var (app, _) = await DeviceStandIns.StartKioskAsync(_ => { }, server, Tasks.AdPlayerTests.TwoMonitorWindow.Create().Window);
        try
        {
            // The tab lists the system tasks, whose defaults the start runner's task dispatcher
            // sets on a new kiosk (a host without a window has no start runner).
            app.Services.GetRequiredService<Galdelin.Kiosk.SystemTasks.SystemTask.SystemTaskDispatcher>().RunTask();
            var settings = app.Services.GetRequiredService<SettingsManager>().Settings;
            await PaymentsStartTests.Until(() => Task.FromResult(settings.SystemTaskSettings.Settings != null), "the system tasks' defaults", 30);
            await using Browser browser = await SignInAsync(app);

            // The capacity typed on the tab's keyboard is stored when the engineer leaves the tab;
            // a zero is not taken.
            async Task<string> LeaveWithCapacityAsync(string digits)
            {
                await browser.TapTabAsync("Налаштування");
                await browser.TapElementAsync("""
                    [...document.querySelectorAll('div')].find(e => e.innerText.trim() === 'Ємність касети:' && e.children.length === 0)
                      ?.nextElementSibling?.querySelector('.mi-overlay')
                    """, "the cassette capacity", 20);
                await browser.TapInAsync(".popup-service-page", "Стерти все");
                foreach (char key in digits)
                    await browser.TapInAsync(".popup-service-page", key.ToString());
                await browser.TapInAsync(".popup-service-page", "ДАЛІ");
                await browser.TapTabAsync("Головна");
                await browser.WaitForTextAsync("Версія ПЗ:");
                using IServiceScope scope = app.Services.CreateScope();
                return await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetKioskProperty(KioskPropertyKeys.CassetteCapacity));
            }
            Assert.Equal("600", await LeaveWithCapacityAsync("600"));
            Assert.Equal("600", await LeaveWithCapacityAsync("0"));
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }

    [Fact]
    public async Task Main_tab_shows_the_kiosks_number_version_and_network_links()
    {
        var server = await ServerWithEngineerAsync();
        var (app, _) = await DeviceStandIns.StartKioskAsync(_ => { }, server);
        try
        {
            await using Browser browser = await SignInAsync(app);
            foreach (string shown in new[] { $"{KioskId}", Assembly.GetEntryAssembly()!.GetName().Version!.ToString(), "kifb0", "kifb1" })
                await browser.WaitForTextAsync(shown);
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }

    [Fact]
    public async Task Engineer_raises_the_second_network_interface_and_its_route_leads_also_after_a_restart()
    {
        var server = await ServerWithEngineerAsync();
        var (app, _) = await DeviceStandIns.StartKioskAsync(_ => { }, server);
        var settings = app.Services.GetRequiredService<SettingsManager>();
        try
        {
            var network = app.Services.GetRequiredService<INetworkDeviceManager>();
            await PaymentsStartTests.Until(() => Task.FromResult(network.Interfaces.Count() == 2), "NetworkManager's two links");
            await using Browser browser = await SignInAsync(app);

            // The rows in the manager's order; the second is raised, and the order is kept when
            // the engineer leaves the tab.
            await browser.TapTabAsync("Пристрої");
            await browser.WaitForAsync("document.querySelectorAll('.network-interface-item').length === 2", "the interfaces' rows", 30);
            string raised = (string)await browser.EvalAsync("document.querySelectorAll('.network-interface-item')[1].innerText.split(' ')[0]");
            await browser.TapSelectorAsync(".network-interface-item:nth-child(2)");
            await browser.TapInAsync(".network-interfaces-priority-btns", "Підвищити");
            await browser.WaitForAsync($"document.querySelector('.network-interface-item').innerText.startsWith('{raised} ')", "the raised row first");
            await browser.TapTabAsync("Головна");
            string[] names = [raised, network.Interfaces.Select(i => i.Interface.Name).Single(name => name != raised)];

            // NetworkManager's default routes take the new order, and the settings file keeps it.
            await PaymentsStartTests.Until(() => Task.FromResult(Network.NetworkSupervisionTests.Routes().Contains($"dev {names[0]} proto static metric 100")), "the raised link's route first");
            Assert.Contains($"dev {names[1]} proto static metric 200", Network.NetworkSupervisionTests.Routes());
            using (var saved = new SettingsManager())
                Assert.Equal(names, saved.Settings.NetworkSettings.InterfaceSettings.OrderBy(s => s.Priority).Select(s => s.Name));

            // A restart, NetworkManager's profiles brought up again as at the machine's: the kiosk
            // lists the links in the saved order and their routes take it again.
            await DeviceStandIns.StopKioskAsync(app, server);
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan0");
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan1");
            server = await ServerWithEngineerAsync();
            (app, _) = await DeviceStandIns.StartKioskAsync(_ => { }, server);
            network = app.Services.GetRequiredService<INetworkDeviceManager>();
            await PaymentsStartTests.Until(() => Task.FromResult(network.Interfaces.Count() == 2), "NetworkManager's two links");
            Assert.Equal(names, network.Interfaces.Select(i => i.Interface.Name));
            await PaymentsStartTests.Until(() => Task.FromResult(Network.NetworkSupervisionTests.Routes().Contains($"dev {names[0]} proto static metric 100")), "the raised link's route first again");
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(app, server);
            // The settings file and NetworkManager are the machine's: the order goes.
            settings.Settings.NetworkSettings.InterfaceSettings = null;
            settings.Save();
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan0");
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan1");
        }
    }

    [Fact]
    public async Task Certificate_tab_shows_the_kiosks_certificate_and_a_new_one_is_installed_for_the_right_password_only()
    {
        var server = await ServerWithEngineerAsync();
        var (app, _) = await DeviceStandIns.StartKioskAsync(_ => { }, server);
        try
        {
            var certificate = app.Services.GetRequiredService<ICertificateAccessor>().Certificate;
            await using Browser browser = await SignInAsync(app);
            await browser.TapTabAsync("Сертифікат");
            await browser.WaitForTextAsync(certificate.Thumbprint);

            // The request is filled with the kiosk's number and its certificate's serial; the
            // engineer's password is typed wrong.
            await browser.TapAsync("Новий...");
            await browser.WaitForTextAsync(certificate.SerialNumber);
            await browser.TapSelectorAsync(".login-inputs dd:nth-of-type(2) .mi-overlay");
            await browser.TypeAsync("1111");
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForTextAsync("Невірний логін або пароль");
            Assert.Equal(certificate.Thumbprint, app.Services.GetRequiredService<ICertificateAccessor>().Certificate.Thumbprint);

            // The right password: the server's certificate for the kiosk's request is installed
            // and the restart asked for (the dispatcher keeps a test process's first exit reason,
            // so the kiosk's log shows it).
            await browser.TapSelectorAsync(".login-inputs dd:nth-of-type(2) .mi-overlay");
            foreach (char _ in "1111")
                await browser.TapAsync("Стерти");
            await browser.TypeAsync("2580");
            await browser.TapAsync("ДАЛІ");
            // The program's log folder, set once per process (the first kiosk's in a run of the suite).
            string logs = Galdelin.KioskConsts.PathData.PathHelper.LogPath;
            await PaymentsStartTests.Until(() => Task.FromResult(Directory.Exists(logs) && Directory.GetFiles(logs, "app-*.log").Any(log => File.ReadAllText(log).Contains("Перезапуск ПЗ..."))), "the restart asked for", 60);
            X509Certificate2 installed = app.Services.GetRequiredService<ICertificateAccessor>().Certificate;
            Assert.Equal(("CN=Processing stand-in CA", true), (installed.Issuer, installed.HasPrivateKey));
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }

    /// <summary>
    /// The stand-in with the back office's engineer (his password as its MD5), set before the
    /// kiosk's first check-in, whose sync takes the users (kiosk.db has none yet).
    /// </summary>
    internal static async Task<ProcessingStandIn> ServerWithEngineerAsync()
    {
        var server = await ProcessingStandIn.StartAsync();
        // The kiosk the back office knows: its certificate in the store and on the server (without
        // one the kiosk's requests are refused and nothing syncs).
        byte[] certificate = CertificateStoreCollection.ImportKiosk(KioskId).RawData;
        (await server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", certificate)).EnsureSuccessStatusCode();
        (await server.Http.PostAsJsonAsync("/stub/users", new[]
        {
            new { userId = 5, userLogin = "eng", userName = "Engineer", userPassword = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("2580"))), _userRoleId = 7 },
        })).EnsureSuccessStatusCode();
        return server;
    }

    /// <summary>Opens the sign-in page and waits for the start's sync to bring the engineer.</summary>
    internal static async Task<Browser> OpenSignInAsync(WebApplication app)
    {
        // A kiosk with no users, no certificate and no service password lets anyone in: the page
        // asks for a sign-in once the start's sync has brought the engineer.
        using (IServiceScope scope = app.Services.CreateScope())
        {
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await PaymentsStartTests.Until(async () => await mediator.Send(new GetUserById(5)) != null, "the engineer from the server", 60);
        }
        Browser browser = await Browser.OpenServiceMenuAsync(app.Urls.First());
        await browser.WaitForTextAsync("Пароль:");
        return browser;
    }

    private static async Task<Browser> SignInAsync(WebApplication app)
    {
        Browser browser = await OpenSignInAsync(app);
        await browser.TypeAsync("eng");
        await browser.TapSelectorAsync(".password-line .mi-overlay");
        await browser.TypeAsync("2580");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForAsync("location.pathname.endsWith('/ServiceMenu/Main')", "the main menu", 60);
        return browser;
    }
}
