using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Processing;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.Archiver;
using Interfaces.Certificates;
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

    /// <param name="prepare">What is in kiosk.db before the start.</param>
    private static async Task<WebApplication> StartKioskAsync(ProcessingStandIn server, string root, string[] args = null, Func<WebApplication, Task> prepare = null)
    {
        Certificates.ImportFromPFX(CertificateStoreCollection.IssueKioskBundle(KioskId), KioskId.ToString());
        var kiosk = Program.BuildApp([.. TestPaths.Args(root, TestPaths.FreeUrl()), $"--ApiOptions:Hosts:0={server.ApiUrl}", .. args ?? []]);
        if (prepare != null)
            await prepare(kiosk);
        await kiosk.StartAsync();
        return kiosk;
    }

    private static async Task StopKioskAsync(WebApplication kiosk, ProcessingStandIn server)
    {
        await kiosk.StopAsync();
        CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        await kiosk.DisposeAsync();
        await server.DisposeAsync();
    }

    internal static async Task Until(Func<Task<bool>> condition, string what, int seconds = 30)
    {
        for (int i = 0; i < seconds * 10 && !await condition(); i++)
            await Task.Delay(100);
        Assert.True(await condition(), what);
    }

    [Fact]
    public async Task Event_log_entries_reach_the_server_through_the_started_events_sender()
    {
        var server = await ProcessingStandIn.StartAsync();
        var kiosk = await StartKioskAsync(server, TestPaths.NewRoot());
        try
        {
            Assert.Contains(kiosk.Services.GetRequiredService<IEventsSender>(), kiosk.Services.GetServices<IHostedService>());
            var mediator = kiosk.Services.GetRequiredService<IMediator>();
            await mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady, "first"));
            await mediator.Send(new AddEventLog(EventSource.EsSystem, EventCode.EventSystemModuleStartReceiveIsMakeDevicesNotReady, "second", forceSendEvents: true));

            List<EventLog> sent = [];
            await Until(async () =>
            {
                sent = (await server.ReceivedAsync("Event/NewEventLog/Zip"))
                    .SelectMany(b => ArchiverSerializer.ExtractObject<List<EventLog>>(Convert.FromBase64String(b.GetValue<string>()))).ToList();
                return sent.Any(e => e.BinData == "second");
            }, "both entries are uploaded");
            Assert.Contains(sent, e => e.BinData == "first");
        }
        finally
        {
            await StopKioskAsync(kiosk, server);
        }
    }
}
