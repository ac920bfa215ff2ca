/*
 * Starts a whole kiosk host against the processing server and checks that the payments area's
 * hosted services talk to it. Event log entries arrive as archived Base64 batches. Commands queued
 * on the server run on the kiosk and their statuses post back: shell commands, a dependency cache
 * reset and a configuration update. Until polls a condition and asserts it a last time, and the
 * other payment test classes reuse it. Tests that queue commands seed kiosk.db through
 * CheckingInEvery2sAsync so the kiosk checks in often. Each test stops the kiosk and the server in
 * its finally block.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Processing;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.Archiver;
using Interfaces.Modules;
using MediatR;
using Microsoft.Extensions.Hosting;
using EventLog = Garvifen.BusinessObjects.Event.EventLog;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// The payments area's hosted services as the program's start registers them, against the
/// processing server stand-in, with the kiosk's certificate in its store before the start.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PaymentsStartTests
{
    private const int KioskId = 4721;

    /// <summary>
    /// Tries up to seconds * 10 times, 100 ms apart, so the default 30 gives 300 tries (about 30 s
    /// plus each condition's own time). The closing assert evaluates the condition once more, so
    /// the failure message names what never happened.
    /// </summary>
    internal static async Task Until(Func<Task<bool>> condition, string what, int seconds = 30)
    {
        // The loop ends at the first true result, so the condition can run up to seconds * 10 + 1
        // times. Callers rely on each run having side effects, such as refreshing a captured list
        // or forcing a command fetch.
        for (int i = 0; i < seconds * 10 && !await condition(); i++)
            await Task.Delay(100);
        Assert.True(await condition(), what);
    }

    /// <summary>
    /// Lets synchronous checks, like a device state, share the same polling loop and timeout.
    /// </summary>
    internal static Task Until(Func<bool> condition, string what, int seconds = 30) => Until(() => Task.FromResult(condition()), what, seconds);

    [Fact]
    public async Task Event_log_entries_reach_the_server_through_the_started_events_sender()
    {
        var (kiosk, server) = await DeviceStandIns.StartKioskAsync(kioskId: KioskId);
        try
        {
            // The events sender resolved by its interface must be one of the hosted services,
            // which means the host itself starts it.
            Assert.Contains(kiosk.Services.GetRequiredService<IEventsSender>(), kiosk.Services.GetServices<IHostedService>());
            var mediator = kiosk.Services.GetRequiredService<IMediator>();
            // The first entry is added without a forced send.
            await mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady, "first"));
            // The second entry forces a send. The test waits for it to arrive and then also
            // expects the first entry among everything uploaded so far.
            await mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady, "second", forceSendEvents: true));

            List<EventLog> sent = [];
            await Until(async () =>
            {
                // Each recorded body is a JSON string holding the Base64 of an archived
                // List<EventLog>. Flattening all the bodies gathers every entry uploaded so far,
                // so sent is rebuilt from scratch on each poll.
                sent = (await server.ReceivedAsync("Event/NewEventLog/Zip"))
                    .SelectMany(b => ArchiverSerializer.ExtractObject<List<EventLog>>(Convert.FromBase64String(b.GetValue<string>()))).ToList();
                return sent.Any(e => e.BinData == "second");
            }, "both entries are uploaded");
            Assert.Contains(sent, e => e.BinData == "first");
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }

    /// <summary>A kiosk with its catalogue, checking in every 2 s rather than every 10 minutes.</summary>
    private static async Task CheckingInEvery2sAsync(WebApplication app)
    {
        // PingFrequency is stored as text; "2" makes the kiosk check in with the server every 2
        // seconds.
        await using var context = app.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
        context.KioskProperties.Add(new KioskProperty { Key = nameof(KioskPropertyKeys.PingFrequency), Value = "2" });
        // One activated service (Id 7) with its currency, group and provider, whose entry page is
        // the first Blazor page.
        context.Services.Add(new Galdelin.Kiosk.Data.Model.Services.Service
        {
            Id = 7, Name = "Mobile top-up", EntryPage = Galdelin.Kiosk.Controls.Consts.Pages.BlazorPages.First(), Activated = true,
            Currency = new Galdelin.Kiosk.Data.Model.Payments.Currency { Id = 1, Name = "UAH" },
            ServiceGroup = new Galdelin.Kiosk.Data.Model.Services.ServiceGroup { Id = 1, Name = "Mobile" },
            Provider = new Galdelin.Kiosk.Data.Model.Services.Provider { Id = 1, IsActive = true }
        });
        await context.SaveChangesAsync();
    }

    [Fact]
    public async Task Remote_commands_queued_on_the_server_run_and_their_results_go_back()
    {
        // The server starts first so both commands are already queued when the kiosk first checks
        // in.
        var server = await ProcessingStandIn.StartAsync();
        // Each command as the server keeps it: its type, its argument string (empty) and the shell
        // command.
        (await server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = CommandTypeExtensions.RunCmdCommand, _args = "", ExtendedData = "echo kiosk-$((6*7))" })).EnsureSuccessStatusCode();
        (await server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = CommandTypeExtensions.RunCmdCommand, _args = "", ExtendedData = "ls /no/such/folder" })).EnsureSuccessStatusCode();
        // The server is passed in, so the tuple's second element is that same server and is
        // dropped here.
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId, prepare: CheckingInEvery2sAsync);
        try
        {
            Assert.Contains(kiosk.Services.GetRequiredService<global::Interfaces.IRemoteController>(), kiosk.Services.GetServices<IHostedService>());
            JsonArray statuses = [];
            // Property names are matched case-insensitively, so lookups such as "ExecutedSuccess"
            // work whatever casing the server sends. The wait lasts up to 60 s, until two reports
            // exist.
            await Until(async () => (statuses = JsonNode.Parse(await server.Http.GetStringAsync("/stub/commands/status"), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray()).Count == 2, "both commands report back", 60);
            // Statuses come back in the order the commands were queued: the echo succeeds and the
            // ls of a missing folder fails.
            Assert.Equal([true, false], statuses.Select(s => (bool)s["ExecutedSuccess"]));
            // The shell's output travels in ErrorMessage even on success: $((6*7)) expands to 42,
            // so echo prints "kiosk-42".
            Assert.Equal("kiosk-42", (string)statuses[0]["ErrorMessage"]);
            Assert.Contains("No such file", (string)statuses[1]["ErrorMessage"]);
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }

    [Fact]
    public async Task Dependency_cache_command_has_the_kiosk_read_its_properties_again_and_reports_success()
    {
        var server = await ProcessingStandIn.StartAsync();
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId, prepare: CheckingInEvery2sAsync);
        try
        {
            // The property provider keeps what it has read; the value is then changed in kiosk.db.
            var properties = kiosk.Services.GetRequiredService<Galdelin.Kiosk.Interfaces.Providers.IKioskPropertyProvider>();
            // The provider returns the seeded 2 and keeps it.
            Assert.Equal(2, properties.GetInt(KioskPropertyKeys.PingFrequency));
            await using (var context = kiosk.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                context.KioskProperties.Single(p => p.Key == nameof(KioskPropertyKeys.PingFrequency)).Value = "3";
                await context.SaveChangesAsync();
            }
            // After the change in kiosk.db the provider still returns its kept 2, which shows it
            // does not re-read on each call.
            Assert.Equal(2, properties.GetInt(KioskPropertyKeys.PingFrequency));

            (await server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = CommandTypeExtensions.ClearDependencyCache, _args = "" })).EnsureSuccessStatusCode();
            JsonArray statuses = [];
            await Until(async () => (statuses = JsonNode.Parse(await server.Http.GetStringAsync("/stub/commands/status"), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray()).Count == 1, "the command reports back", 60);
            Assert.True((bool)statuses[0]["ExecutedSuccess"], (string)statuses[0]["ErrorMessage"]);
            // Once ClearDependencyCache has run, the provider reads kiosk.db again and returns the
            // new 3.
            Assert.Equal(3, properties.GetInt(KioskPropertyKeys.PingFrequency));
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }

    [Fact]
    public async Task Configuration_command_copies_the_servers_sections_into_the_settings_and_saves_them()
    {
        var server = await ProcessingStandIn.StartAsync();
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId, prepare: CheckingInEvery2sAsync);
        // The settings manager and the original height and key size are captured before the try,
        // so finally can put them back.
        var settings = kiosk.Services.GetRequiredService<SettingsConfig.SettingsManager>();
        (uint height, int keySize) = (settings.Settings.UISettings.MainDisplayResolutionHeight, settings.Settings.PaymentsSettings.PaymentSignKeySize);
        try
        {
            // The server's AT commands and a startup scripts' member, as the command's model holds them:
            // arguments that are not name=value pairs, which the status sent back must not parse.
            // The UI and payments sections leave the display height and the sign key size unsent.
            var configuration = new Galdelin.Kiosk.Processing.Model.UpdateConfigurationCommand
            {
                UiConfiguration = new(),
                PaymentsSettings = new() { NeedToSendUndeliveredPaymentsBeforeValidation = true },
                NetworkConfiguration = new() { RetryCount = 4, ATCommands = [new() { CommandName = "Balance", Command = "AT+CUSD=1,\"*111#\"" }, new() { CommandName = "Number", Command = "AT+CUSD=1,\"*161#\"" }] },
                StartupScriptsSettings = new() { AlwaysSyncStartxService = true },
            };
            // The configuration travels in _args as Newtonsoft JSON. The reply carries the
            // kioskCommandId the server assigned, which is later matched against the returned
            // status.
            var queued = await (await server.Http.PostAsJsonAsync("/stub/commands", new { CommandID = CommandTypeExtensions.UpdateKioskConfiguration, _args = Newtonsoft.Json.JsonConvert.SerializeObject(configuration) })).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonObject>();
            JsonArray statuses = [];
            // Waits for at least one report and reads only the first.
            await Until(async () => (statuses = JsonNode.Parse(await server.Http.GetStringAsync("/stub/commands/status"), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray()).Count >= 1, "the command reports back", 60);
            Assert.True((bool)statuses[0]["ExecutedSuccess"], (string)statuses[0]["ErrorMessage"]);
            // The status must belong to this command: its KioskCommandID equals the id the queue
            // returned.
            Assert.Equal((int)queued["kioskCommandId"], (int)statuses[0]["KioskCommandID"]);

            // A new SettingsManager reads the settings file, so these checks see what was saved,
            // not only what the running kiosk holds in memory.
            using var saved = new SettingsConfig.SettingsManager();
            Assert.Equal(4, saved.Settings.NetworkSettings.RetryCount);
            Assert.Equal(["Balance", "Number"], saved.Settings.NetworkSettings.ATCommands.Select(c => c.CommandName));
            Assert.True(saved.Settings.StartupScriptsSettings.AlwaysSyncStartxService);
            // The UI and payments sections were sent without the height and key size, so the saved
            // values must still be the captured originals.
            Assert.Equal(height, saved.Settings.UISettings.MainDisplayResolutionHeight);
            Assert.Equal(keySize, saved.Settings.PaymentsSettings.PaymentSignKeySize);
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
            // The settings file is the machine's: the server's values go.
            settings.Settings.NetworkSettings.RetryCount = 3;
            settings.Settings.NetworkSettings.ATCommands = [];
            settings.Settings.StartupScriptsSettings.AlwaysSyncStartxService = false;
            settings.Settings.UISettings.MainDisplayResolutionHeight = height;
            settings.Settings.PaymentsSettings.PaymentSignKeySize = keySize;
            settings.Save();
        }
    }
}
