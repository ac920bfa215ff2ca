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
            Assert.True(Directory.Exists(Path.Combine(root, "logs")));
        }
        finally
        {
            await app.StopAsync();
        }
    }
}
