using Galdelin.Kiosk.App;

namespace Galdelin.Kiosk.Tests.Screens3;

[Collection("Screens3")]
public class StartPageCircuitTests
{
    [Fact]
    public async Task Start_page_opens_its_circuit_in_a_browser_and_shows_its_content()
    {
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, url));
        await app.StartAsync();
        try
        {
            // Prerendering is off: the header's text comes only through the interactive circuit.
            await using Browser browser = await Browser.OpenAsync(url + "/");
            await browser.WaitForTextAsync("Термінал №");
            Assert.EndsWith("/blazor/UIStart", (string)await browser.EvalAsync("location.href"));
        }
        finally
        {
            await app.StopAsync();
        }
    }
}
