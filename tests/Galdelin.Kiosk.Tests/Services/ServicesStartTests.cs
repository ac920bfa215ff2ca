/*
 * Each test starts its own ProcessingStandIn and a kiosk wired to it, and the finally block stops
 * both so a failed assertion leaves no process running. The first test checks that to-dos seeded
 * on the server come in through the sync loop that starts with the host, reach the service menu's
 * IToDoManager, and that a completed one goes back. The second test checks that technical breaks
 * are kept in kiosk.db and replaced list by list, and that mail goes out through the SMTP settings
 * the server names, caught by SmtpSink. Background work is awaited with PaymentsStartTests.Until,
 * which polls a condition.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Payments;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskToDo;
using Garvifen.BusinessObjects.Service;
using Interfaces.DB;
using Interfaces.KioskToDo;
using Microsoft.Extensions.Hosting;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;
using Service = Galdelin.Kiosk.Data.Model.Services.Service;
using ServiceGroup = Galdelin.Kiosk.Data.Model.Services.ServiceGroup;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The to-do sync loop (AddKioskToDoServices) and the kiosk services (AddKioskServices) as the
/// program's start registers them, against the processing server stand-in, with the kiosk's
/// certificate in its store before the start.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ServicesStartTests
{
    private const int KioskId = 4713;

    [Fact]
    public async Task Server_to_dos_come_in_through_the_started_sync_loop_and_an_answer_goes_back()
    {
        // The server is started and seeded before the kiosk, so the loop's first pass finds both
        // to-dos waiting.
        var server = await ProcessingStandIn.StartAsync();
        (await server.Http.PostAsJsonAsync("/stub/todos", new { KioskTaskId = 5, Message = "Замінити рулон", StatusId = 0 })).EnsureSuccessStatusCode();
        (await server.Http.PostAsJsonAsync("/stub/todos", new { KioskTaskId = 6, Message = "Почистити купюроприймач", StatusId = 0 })).EnsureSuccessStatusCode();
        // The kiosk is given this seeded server instead of starting its own.
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId);
        try
        {
            var toDos = kiosk.Services.GetRequiredService<IDBToDos>();
            var sender = kiosk.Services.GetRequiredService<IToDoSender>();
            // The sender is itself a hosted service, so the host's start runs the loop and the
            // test never calls it.
            Assert.Contains(sender, kiosk.Services.GetServices<IHostedService>());
            // The test waits until both to-dos are saved in kiosk.db.
            await PaymentsStartTests.Until(async () => (await toDos.GetKioskToDosAsync()).Count == 2, "the loop's first pass brings both to-dos");

            using var scope = kiosk.Services.CreateScope();
            // The service menu's list loads itself when it is first asked for.
            var manager = scope.ServiceProvider.GetRequiredService<IToDoManager>();
            await PaymentsStartTests.Until(() => Task.FromResult(manager.ToDoCount == 2), "the list loads");
            // The items are ordered by id so that the check does not depend on the list's own
            // order.
            Assert.Equal(["Замінити рулон", "Почистити купюроприймач"], manager.ToDoItems.OrderBy(i => i.ToDoId).Select(i => i.Message));

            // The engineer completes one; the service menu sends it at once.
            ToDoItem roll = manager.ToDoItems.Single(i => i.ToDoId == 5);
            roll.ToDoStatusId = (int)ToDoStatuses.Completed;
            roll.UserId = 7;
            // The completed status and user 7 are saved to the database first, so that the send
            // below finds the change.
            await toDos.UpdateKioskToDoAsync(roll);
            await manager.SendToDosToServerAsync();
            // This reloads the list after sending, so the completed to-do drops out of it.
            await manager.UpdateToDosAsync();

            var onServer = await server.Http.GetFromJsonAsync<JsonArray>("/stub/todos");
            // The server keeps the order 5 then 6, so the first is Completed and the second still
            // has status 0.
            Assert.Equal([(int)ToDoStatuses.Completed, 0], onServer.Select(t => (int)t["StatusId"]));
            // The user id travels to the server along with the status.
            Assert.Equal(7, (long)onServer[0]["UserId"]);
            Assert.Equal(6, Assert.Single(manager.ToDoItems).ToDoId);
            // Nothing is left pending after the send.
            Assert.Empty(await toDos.GetToDosToSendAsync());
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }

    [Fact]
    public async Task Started_kiosk_services_keep_technical_breaks_and_send_mail_through_the_servers_smtp_settings()
    {
        // The sink starts first because its address has to go into the server's --smtp argument.
        using var mail = new SmtpSink();
        // --smtp gives the mail server's host:port, and --smtp-user gives the account the kiosk
        // then uses as sender.
        var server = await ProcessingStandIn.StartAsync("--smtp", mail.Address, "--smtp-user", "kiosk4713@kiosk.test");
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId);
        try
        {
            await using (var context = kiosk.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                var currency = new Currency { Id = 980, Name = "UAH" };
                var group = new ServiceGroup { Id = 1, Name = "Mobile" };
                var provider = new Provider { Id = 1, IsActive = true };
                // Services 3, 7 and 9 (named s3, s7, s9) share one currency, group and provider
                // instance, so each of those is added only once.
                context.Services.AddRange(new[] { 3, 7, 9 }.Select(id => new Service { Id = id, Name = $"s{id}", Currency = currency, ServiceGroup = group, Provider = provider, Activated = true }));
                await context.SaveChangesAsync();
            }

            // Technical breaks as the server's planned connect hands them on: the set is kept in
            // kiosk.db and replaced by the next list.
            var breaks = kiosk.Services.GetRequiredService<ITechnicalBreakService>();
            // A new context is opened on each call, so each read sees what the break service
            // saved.
            int[] InBreak()
            {
                using var context = kiosk.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
                return context.Services.Where(s => s.InTechnicalBrake == true).Select(s => s.Id).OrderBy(id => id).ToArray();
            }
            await breaks.SetServiceInTechnicalBreaksAsync([new ServiceTechnicalBreak { ServiceId = 3 }, new ServiceTechnicalBreak { ServiceId = 7 }]);
            Assert.Equal([3, 7], InBreak());
            await breaks.SetServiceInTechnicalBreaksAsync([new ServiceTechnicalBreak { ServiceId = 9 }]);
            // The second list holds only 9, so it replaces the set: 3 and 7 leave the break, and
            // the result goes from [3, 7] to [9].
            Assert.Equal([9], InBreak());

            // Mail to two addresses through the SMTP server the processing server names, its body
            // the HTML the service menu gives (the encashment check); settings without a server are
            // refused.
            using var scope = kiosk.Services.CreateScope();
            var email = scope.ServiceProvider.GetRequiredService<IEmailService>();
            // The two addresses are separated by "; " in one string and come out as a
            // comma-separated To header.
            await email.SendEmailAsync("engineer@kiosk.test; office@kiosk.test", "Інкасація", "<p>Касета 1: 1500 грн</p>");
            // The sink prints END MESSAGE after each message it takes, which marks the mail as
            // delivered.
            await PaymentsStartTests.Until(() => Task.FromResult(mail.Output.Contains("END MESSAGE")), "the mail arrives");
            Assert.Contains("From: \"kiosk4713@kiosk.test\" <kiosk4713@kiosk.test>", mail.Output);
            Assert.Contains("To: engineer@kiosk.test, office@kiosk.test", mail.Output);
            Assert.Contains("Content-Type: text/html", mail.Output);
            // Settings passed explicitly with no server make SendEmailAsync throw
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => email.SendEmailAsync("engineer@kiosk.test", "s", "b", settings: new SmtpSettings()));
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }

    /// <summary>Debian's python3-aiosmtpd on a free port, printing each message it takes.</summary>
    private sealed class SmtpSink : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Output arrives on the process's event thread, so every append and read takes a lock on
        /// this builder.
        /// </summary>
        private readonly System.Text.StringBuilder _output = new();

        public SmtpSink()
        {
            Address = new Uri(TestPaths.FreeUrl()).Authority.Replace("localhost", "127.0.0.1");
            // The -u flag turns off Python's output buffering, so each message reaches
            // OutputDataReceived as soon as it is printed.
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l {Address}")
            { RedirectStandardOutput = true, RedirectStandardError = true });
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            // Standard error is read as well, so its redirected pipe is drained rather than left
            // unread.
            _process.BeginErrorReadLine();
            string[] hostPort = Address.Split(':');
            // The loop retries the connection every 100 ms, and the filter lets the failure at i
            // == 100 escape, so it gives up after about ten seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    using var client = new TcpClient(hostPort[0], int.Parse(hostPort[1]));
                    // A connection that succeeds means the sink is listening, so the constructor
                    // returns.
                    return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Address { get; }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public void Dispose()
        {
            // The process is killed and awaited before its handle is disposed.
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
