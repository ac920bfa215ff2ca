using System.Diagnostics;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Services;
using Interfaces.Certificates;
using Microsoft.Extensions.Logging.Abstractions;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Devices;

/// <summary>
/// Runs the Python stand-ins of stubs/ (the cash desk, the contactless card), and the kiosk against
/// the processing server stand-in.
/// </summary>
public static class DeviceStandIns
{
    private static string Script(string folder, string name)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
        {
            dir = dir.Parent;
        }

        return Path.Combine(dir.FullName, "stubs", folder, name);
    }

    /// <summary>The cash desk sends the commands to the kiosk's bridge; one answer per command.</summary>
    public static List<JsonObject> CashDesk(int port, params string[] commands)
    {
        var info = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Script("CashDesk", "cash_desk.py"));
        info.ArgumentList.Add("--port");
        info.ArgumentList.Add(port.ToString());
        foreach (var command in commands)
        {
            info.ArgumentList.Add(command);
        }

        using var process = Process.Start(info);
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => JsonNode.Parse(line)!.AsObject()).ToList();
    }

    /// <summary>Puts a card on the virtual reader until the returned process is killed.</summary>
    public static Process Card(string pan, string expiry, string scheme = "visa")
    {
        var info = new ProcessStartInfo("python3") { RedirectStandardError = true };
        info.ArgumentList.Add(Script("NfcCard", "virtual_card.py"));
        foreach (var argument in new[] { "--pan", pan, "--expiry", expiry, "--scheme", scheme })
        {
            info.ArgumentList.Add(argument);
        }

        return Process.Start(info);
    }

    /// <summary>
    /// Starts the kiosk as the program does, against the processing server stand-in (a new one
    /// unless given), with the device settings set before the start and again after it (the
    /// settings file is shared by the process and reloaded when another one writes it). With a
    /// kiosk id, that kiosk's certificate is put in its store and given to the server first;
    /// prepare gets the built kiosk before its start (kiosk.db's rows).
    /// </summary>
    public static async Task<(WebApplication Kiosk, ProcessingStandIn Server)> StartKioskAsync(Action<SettingsConfig.Settings> settings = null, ProcessingStandIn server = null,
        Galdelin.Kiosk.Interfaces.UI.IWindowManager window = null, int kioskId = 0, Func<WebApplication, Task> prepare = null)
    {
        server ??= await ProcessingStandIn.StartAsync();
        if (kioskId != 0)
            (await server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={kioskId}", CertificateStoreCollection.ImportKiosk(kioskId).RawData)).EnsureSuccessStatusCode();
        else
            // kiosk.db is keyed from the store's certificate as it is now, not one an earlier kiosk kept.
            new CertificateAccessor(NullLogger<CertificateAccessor>.Instance).NewCertificateImported();
        WebApplication kiosk = Program.BuildApp([.. TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()), $"--ApiOptions:Hosts:0={server.ApiUrl}"], window == null ? null : () => window);
        settings?.Invoke(kiosk.Services.GetRequiredService<SettingsManager>().Settings);
        if (prepare != null)
            await prepare(kiosk);
        await kiosk.StartAsync();
        settings?.Invoke(kiosk.Services.GetRequiredService<SettingsManager>().Settings);
        return (kiosk, server);
    }

    /// <summary>
    /// Stops the kiosk first (its device search writes kiosk.db, which the store's certificate
    /// keys), takes the test certificates out of the store, and stops the server when given.
    /// </summary>
    public static async Task StopKioskAsync(WebApplication kiosk, ProcessingStandIn server = null)
    {
        await kiosk.StopAsync();
        CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        await kiosk.DisposeAsync();
        if (server != null)
            await server.DisposeAsync();
    }

    public static void Remove(Process card)
    {
        card.Kill();
        card.WaitForExit();
        card.Dispose();
        // pcscd looks at the reader a few times a second: the next card goes on once it has seen this one go.
        using var context = new PCSC.SCardContext();
        if (context.Establish() != PCSC.SCardError.Success || context.GetReaders() is not [var reader, ..]) return;
        var state = PCSC.SCardState.Unaware;
        for (var until = DateTime.UtcNow.AddSeconds(5); DateTime.UtcNow < until;)
        {
            if (context.GetStatusChange(reader, state, TimeSpan.FromMilliseconds(500), out var now) == PCSC.SCardError.Success)
            {
                if (!now.HasFlag(PCSC.SCardState.Present)) return;
                state = now;
            }
        }
    }
}
