using System.Net;
using Galdelin.Kiosk.App;

namespace Galdelin.Kiosk.Tests.Start;

public class HostStartTests
{
    [Fact]
    public async Task Host_built_as_the_program_does_answers_on_its_url()
    {
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, url));
        await app.StartAsync();
        try
        {
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            HttpResponseMessage response = await client.GetAsync(url + "/");
            Assert.NotEqual(HttpStatusCode.InternalServerError, response.StatusCode);
            // PathHelper keeps the first paths it was given in this process (another test's host may
            // have come first), and the start creates the folders it names.
            Assert.True(Directory.Exists(Galdelin.KioskConsts.PathData.PathHelper.LogPath));
        }
        finally
        {
            await app.StopAsync();
        }
    }
}
