/*
 * Each test starts the kiosk web app in this process on a new data root and a free URL, then
 * drives the service menu through a browser helper. The app is stopped in a finally block. The
 * first test checks that a kiosk with no setup opens the menu without a login and that switching
 * tabs shows each tab's content. The second test loads an engineer into the processing server's
 * user list, points the app's first API host at that server, and types the login, password and
 * kiosk number into the certificate page. It then waits until the certificate accessor reports an
 * installed certificate with its private key.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.Services;
using Interfaces.Certificates;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

[Collection("ServiceMenuAndCashDeskScreens")]
public class ServiceMenuTests
{
    [Fact]
    public async Task A_new_kiosk_opens_the_service_menu_at_once_and_its_tabs_show_their_content()
    {
        // A new root for each test means no kiosk.db, users or certificate are left over from an
        // earlier test.
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, url));
        await app.StartAsync();
        try
        {
            // No users, no certificate and no service password: the sign-in lets the engineer in.
            await using Browser browser = await Browser.OpenServiceMenuAsync(url);
            // Text from the task-log tab appearing is how the test knows the menu opened.
            await browser.WaitForTextAsync("Журнал задач");

            // Each wait looks for text that only the tapped tab's content shows, so a tab that
            // does not switch makes the wait fail.
            await browser.TapAsync("Пристрої");
            await browser.WaitForTextAsync("Відправка АT команд");
            await browser.TapAsync("Журнал задач");
            await browser.WaitForTextAsync("Оновити завдання з серверу");
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task A_new_kiosk_gets_its_certificate_for_the_engineers_login_password_and_kiosk_number_typed_on_the_page()
    {
        // With await using, the server is disposed after the finally block has stopped the app.
        await using var server = await ProcessingStandIn.StartAsync();
        (await server.Http.PostAsJsonAsync("/stub/users", new[]
        {
            new { userId = 5, userLogin = "eng", userName = "Engineer", userPassword = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("2580"))) },
        })).EnsureSuccessStatusCode();
        string url = TestPaths.FreeUrl();
        // The extra command-line argument sets ApiOptions:Hosts:0 to the server's URL, so the
        // app's first API host is this server.
        WebApplication app = Program.BuildApp([.. TestPaths.Args(TestPaths.NewRoot(), url), $"--ApiOptions:Hosts:0={server.ApiUrl}"]);
        await app.StartAsync();
        // The accessor is taken before the try block so the finally block can clear the
        // certificate stores through it.
        var accessor = app.Services.GetRequiredService<ICertificateAccessor>();
        try
        {
            // Without a certificate every other request is refused; the new one's request is not.
            await using Browser browser = await Browser.OpenServiceMenuAsync(url);
            await browser.TapTabAsync("Сертифікат");
            await browser.TapAsync("Новий...");
            await browser.TypeAsync("eng");
            // The tap on the overlay of the second field moves the input there, and the next
            // TypeAsync fills the password. The third field works the same way for the kiosk
            // number.
            await browser.TapSelectorAsync(".login-inputs dd:nth-of-type(2) .mi-overlay");
            await browser.TypeAsync("2580");
            await browser.TapSelectorAsync(".login-inputs dd:nth-of-type(3) .mi-overlay");
            await browser.TypeAsync("4750");
            await browser.TapAsync("ДАЛІ");
            // This polls HasCertificate, with 60 as the limit, because the certificate arrives
            // after the page's request completes and not when the tap returns.
            await PaymentsStartTests.Until(() => Task.FromResult(accessor.HasCertificate), "the certificate installed", 60);
            // The issuer must be the server's CA, and HasPrivateKey shows the key was joined to
            // the issued certificate.
            Assert.Equal(("CN=Processing stand-in CA", true), (accessor.Certificate.Issuer, accessor.Certificate.HasPrivateKey));
        }
        finally
        {
            try
            {
                await app.StopAsync();
            }
            catch (Microsoft.Data.Sqlite.SqliteException)
            {
                // The program restarts once the certificate is in; a stop in the same process
                // still reads kiosk.db with the key it had before the certificate's rekey.
            }
            // This removes what either test CA issued from the user's stores and resets the
            // accessor, so the next test in the collection starts without this certificate.
            CertificateStoreCollection.Clear(accessor);
        }
    }
}
