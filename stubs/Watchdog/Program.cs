/*
 * Stand-in for the kiosk's watchdog, a separate program that is not in this repository. It is the
 * smallest host of the watchdog's side of the pipe link (part 038, AddWatchdogPipes): the server on
 * the pipe "Watchdog.Next.Pipe" answers the kiosk's GetVersion, PauseWatchdog, GetStatus and
 * Shutdown, and anything else with Unknown, as 038's server does. It holds the named mutex by which
 * the kiosk (RestartHelper) sees that a watchdog runs. It watches nothing: a pause only moves the
 * time until which it says it is paused (30 minutes on), and a shutdown ends it a second after its
 * answer.
 * With the arguments "kiosk GetVersion|Restart|Shutdown [reason]" it sends that one request to the
 * kiosk's pipe "Dispatcher.Next.Kiosk.Pipe" through 038's KioskClient, prints the answer and ends.
 * Start it beside the kiosk, as the same user with the same TMPDIR (the pipes are sockets in the
 * temp folder): dotnet run --project stubs/Watchdog
 */
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;

bool kioskRequest = args.Length >= 2 && args[0] == "kiosk";
var builder = Host.CreateApplicationBuilder(kioskRequest ? [] : args);
builder.Services.AddSingleton<IWatchdogCommands, WatchdogCommands>();
builder.Services.AddWatchdogPipes(builder.Configuration);
using IHost host = builder.Build();

if (kioskRequest)
{
    var kiosk = host.Services.GetRequiredService<IKioskClient>();
    string reason = args.Length > 2 ? args[2] : null;
    string answer = args[1] switch
    {
        "GetVersion" => await kiosk.GetVersionAsync(),
        "Restart" => await kiosk.RestartKioskAsync(reason),
        "Shutdown" => await kiosk.ShutdownKioskAsync(reason),
        _ => throw new ArgumentException("kiosk GetVersion|Restart|Shutdown [reason]")
    };
    Console.WriteLine(answer);
    return 0;
}

using var instance = new Mutex(true, "Global\\App-40fd9c7b-ef17-42f7-97d3-7e0e6f3e1c26", out bool first);
if (!first)
{
    Console.Error.WriteLine("A watchdog already runs.");
    return 1;
}
await host.RunAsync();
return 0;

internal class WatchdogCommands(IHostApplicationLifetime lifetime) : IWatchdogCommands
{
    private static readonly TimeSpan PauseLength = TimeSpan.FromMinutes(30);
    private DateTime _pausedUntil = DateTime.MinValue;

    public Task<string> GetVersionAsync() =>
        Task.FromResult(typeof(WatchdogCommands).Assembly.GetName().Version.ToString());

    public Task<string> PauseWatchdogAsync()
    {
        _pausedUntil = DateTime.Now + PauseLength;
        return GetStatusAsync();
    }

    public Task<string> GetStatusAsync() =>
        Task.FromResult(DateTime.Now < _pausedUntil ? $"paused until {_pausedUntil:HH:mm:ss}" : "running");

    public Task<string> ShutdownAsync()
    {
        // The server sends the answer after this returns, so the host stops a moment later.
        _ = Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(_ => lifetime.StopApplication());
        return Task.FromResult("shutdown_ok");
    }
}
