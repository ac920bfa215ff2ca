using Galdelin.Kiosk.App;

namespace Galdelin.Kiosk.Tests.Screens3;

[Collection("Screens3")]
public class ServiceMenuTests
{
    [Fact]
    public async Task A_new_kiosk_opens_the_service_menu_at_once_and_its_tabs_show_their_content()
    {
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, url));
        await app.StartAsync();
        try
        {
            // No users, no certificate and no service password: the sign-in lets the engineer in.
            await using Browser browser = await Browser.OpenAsync(url + "/blazor/ServiceMenu/Authorization");
            await browser.WaitForTextAsync("Журнал задач");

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
}
