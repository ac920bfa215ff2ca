/*
 * The program's start. The order follows parts-B section 3: paths and settings first, then the web
 * host (Kestrel on http://localhost:5000, the address the ad player is bound to), the parts'
 * registrations, the built provider handed to the service locator, and the window.
 */
using Galdelin.KioskConsts.PathData;
using Serilog;

namespace Galdelin.Kiosk.App;

public static class Program
{
    public const string Url = "http://localhost:5000";

    public static void Main(string[] args)
    {
        WebApplication app = BuildApp(args);
        try
        {
            app.Run();
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Builds the kiosk's web host as the program runs it; tests call it with their own paths.
    /// </summary>
    public static WebApplication BuildApp(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["Kestrel:Url"] ?? Url);

        PathHelper.CreateRequiredDirectories(builder.Configuration);

        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(builder.Configuration)
            .WriteTo.Console()
            .WriteTo.File(Path.Combine(PathHelper.LogPath, $"app-{Environment.ProcessId}-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();
        builder.Host.UseSerilog();

        IServiceCollection services = builder.Services;
        IConfiguration configuration = builder.Configuration;

        WebApplication app = builder.Build();
        return app;
    }
}
