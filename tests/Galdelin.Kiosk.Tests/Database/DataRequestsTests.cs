/*
 * Each test works on the started kiosk that the DatabaseHost fixture shares across the class. It
 * sends requests or publishes events through the app's mediator, or resolves a handler or query
 * service from a scope, and then reads the results back through a fresh context or through the
 * same requests. The tests use separate ids (services 9101–9103, locks 7701–7702, cassette 7801),
 * so rows one test leaves do not satisfy another test's assertions. DispatchProxy subclasses take
 * the place of a network interface, the payments API client and the kiosk property provider, and
 * return preset values.
 */
using System.Reflection;
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Handlers.Payments;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Interfaces.DB;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net.NetworkInformation;

namespace Galdelin.Kiosk.Tests.Database;

/// <summary>
/// The data requests, events and raw queries as the program's mediator and registrations serve
/// them, on the started kiosk's kiosk.db.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class DataRequestsTests(DatabaseHost host) : IClassFixture<DatabaseHost>
{
    /// <summary>
    /// Builds a fully linked service: currency 980, provider 5, group 70, category 3, one
    /// commission at rate 0.01 for payment method 1, and a link row to group 70. Each (Name, Value)
    /// pair becomes a ServiceParam, numbered from 1 in argument order, so ("CardBINs", "4149,5168")
    /// becomes ServiceParam 1 of that service.
    /// </summary>
    private static Service NewService(int id, Position position, params (string Name, string Value)[] parameters)
    {
        var group = new ServiceGroup { Id = 70, Name = "Cards" };
        return new Service
        {
            Id = id, Name = $"Service {id}", Activated = true, Position = position, PayMin = 10, PayMax = 5000,
            Currency = new Currency { Id = 980, Name = "Hryvnia", ShortName = "UAH" }, CurrencyId = 980,
            Provider = new Provider { Id = 5, Name = "Bank" }, ProviderId = 5,
            ServiceGroup = group, ServiceGroupId = 70,
            ServiceCategory = new ServiceCategory { Id = 3, ServiceCategoryName = "Top-up" }, ServiceCategoryId = 3,
            ServiceParams = parameters.Select((p, i) => new ServiceParam { Id = i + 1, ServiceId = id, Name = p.Name, StringValue = p.Value }).ToList(),
            Commissions = [new Commission { Id = id * 10, ServiceId = id, PaymentMethod = 1, Rate = 0.01m }],
            ServicesXServiceGroups = [new ServicesXServiceGroups { ServiceId = id, ServiceGroupId = 70 }],
        };
    }

    [Fact]
    public async Task Services_from_the_server_are_stored_and_found_by_card_number_and_page_parameter()
    {
        // The three services go in one request: 9101 carries the card prefixes and a parameter
        // with a null value, 9102 the default top-up flag, and 9103 the cash desk flag.
        await host.Mediator.Send(new UpdateServices([
            NewService(9101, Position.None, ("CardBINs", "4149,5168"), ("CashToCardAdditionalService", null)),
            NewService(9102, Position.None, ("DefaultCardReplenishment", "1")),
            NewService(9103, Position.None, ("CashDeskService", "1")),
        ]));

        // The card number starts with 5168, which is the second prefix in 9101's comma-separated
        // CardBINs value.
        Assert.Equal(9101, (await host.Mediator.Send(new GetServiceByCardBin("5168123412341234"))).Id);
        // A card no service's prefixes match goes to the default top-up service.
        Assert.Equal(9102, (await host.Mediator.Send(new GetServiceByCardBin("9999123412341234"))).Id);
        // Only 9103 carries CashDeskService = "1", so the lookup must find that one.
        Service cashDesk = await host.Mediator.Send(new GetCashDeskService());
        Assert.Equal(9103, cashDesk.Id);
        // The provider comes back loaded with the service. An id no service has gives null, not an
        // exception.
        Assert.Equal("Bank", (await host.Mediator.Send(new GetServiceById(9101))).Provider.Name);
        Assert.Null(await host.Mediator.Send(new GetServiceById(9199)));
    }

    [Fact]
    public async Task A_kiosk_lock_marked_to_close_is_ready_to_send_until_marked_sent()
    {
        // Only 7701 is marked to close below, so 7702 shows that an open lock is never reported.
        await host.Mediator.Send(new InsertKioskLock(7701, 9101));
        await host.Mediator.Send(new InsertKioskLock(7702, 9101));
        await host.Mediator.Send(new MarkKioskLockNeedToClose(7701));
        // An id no lock has changes nothing.
        await host.Mediator.Send(new MarkKioskLockNeedToClose(7799));

        // A lock is ready to send once it is marked to close and for as long as it is not yet
        // marked sent.
        var ready = await host.Mediator.Send(new GetClosedKioskLocksReadyToSend());
        Assert.Contains(ready, l => l.Id == 7701);
        Assert.DoesNotContain(ready, l => l.Id == 7702);

        // After the sent mark, 7701 drops out of a fresh query, so the same lock is not reported
        // twice.
        await host.Mediator.Send(new MarkKioskLocksAsSent(7701));
        Assert.DoesNotContain(await host.Mediator.Send(new GetClosedKioskLocksReadyToSend()), l => l.Id == 7701);
    }

    /// <summary>The network managers' (020) view of an interface: only what the handler reads.</summary>
    public class NetworkDevice : DispatchProxy
    {
        /// <summary>
        /// Keyed by the interface member's method name, so a property getter is stored as "get_"
        /// followed by the property name.
        /// </summary>
        public Dictionary<string, object> Values { get; } = [];

        /// <summary>
        /// A preset value wins. Otherwise a value-type return gets its default (0, false, the first
        /// enum member), and a void or reference return gets null.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            Values.TryGetValue(targetMethod.Name, out var value) ? value
            : targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }

    [Fact]
    public async Task A_new_active_interface_is_stored_as_a_kiosk_device_and_a_new_registration_clears_them()
    {
        // The proxy object is both an INetworkDevice and a NetworkDevice, so casting it through
        // object reaches its Values.
        var device = DispatchProxy.Create<INetworkDevice, NetworkDevice>();
        ((NetworkDevice)(object)device).Values["get_FullName"] = "eth-test";
        ((NetworkDevice)(object)device).Values["get_SerialNumber"] = "SN-1";
        ((NetworkDevice)(object)device).Values["get_Type"] = NetworkInterfaceType.Ethernet;

        // The handler stores the interface as a kiosk device. The assertions below show that
        // Ethernet is stored as DeviceType.Lan, with the full name as the model.
        await host.Mediator.Publish(new ActiveInterfaceChangedEvent(device));
        // No interface: nothing to store.
        await host.Mediator.Publish(new ActiveInterfaceChangedEvent(null));
        // A new context reads what the handler committed, not anything tracked in memory.
        await using (var context = host.Context())
        {
            var stored = Assert.Single(await context.KioskDevices.Where(d => d.Model == "eth-test").ToListAsync());
            Assert.Equal((DeviceType.Lan, "SN-1"), (stored.Type, stored.Serial));
        }

        // After this registration event, the kiosk device table is empty.
        await host.Mediator.Publish(new AfterNewKioskRegistrationEvent(1, 2));
        await using (var context = host.Context())
            Assert.Empty(await context.KioskDevices.ToListAsync());
    }

    /// <summary>
    /// The processing server, unreachable: every call fails; and the kiosk's properties, every
    /// switch on (here sending empty cassettes).
    /// </summary>
    public class UnreachableServer : DispatchProxy
    {
        /// <summary>
        /// Every bool member answers true. Every other call returns a task that has already failed
        /// with HttpRequestException, so awaiting it behaves like a request that got no answer.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.ReturnType == typeof(bool) ? true : Task.FromException(new HttpRequestException("server unreachable"));
    }

    [Fact]
    public async Task An_empty_cassette_closed_for_a_re_registration_the_server_did_not_get_stays_to_send()
    {
        // The cassette is opened through the mediator, so a real row exists for the handler to
        // close.
        await host.Mediator.Send(new OpenCassette(7801));
        using var scope = host.App.Services.CreateScope();
        // The repositories and the mapper come from the app's scope, so the handler writes to the
        // real database; only the server client and the property provider are proxies.
        var handler = new CassettesHandler(NullLogger<CassettesHandler>.Instance,
            scope.ServiceProvider.GetRequiredService<CassettesRepository>(), scope.ServiceProvider.GetRequiredService<KioskPropertiesRepository>(),
            DispatchProxy.Create<IPaymentsApiClient, UnreachableServer>(), scope.ServiceProvider.GetRequiredService<IMapper>(),
            DispatchProxy.Create<IKioskPropertyProvider, UnreachableServer>());

        // The handler still reports success while every server call fails.
        Assert.True(await handler.Handle(new EnsureCassetteReadyForReRegistrationRequest(5), default));

        // Closed, and still to be sent: the encashment sender sends it once the server answers.
        await using var context = host.Context();
        // Both dates are checked: CloseDate set and CloseSendDate empty means the cassette is
        // closed but its send is still pending.
        var cassette = await context.Cassettes.SingleAsync(c => c.Id == 7801);
        Assert.NotNull(cassette.CloseDate);
        Assert.Null(cassette.CloseSendDate);
    }

    [Fact]
    public async Task A_query_from_the_processing_server_comes_back_as_csv_and_a_broken_one_fails()
    {
        using var scope = host.App.Services.CreateScope();
        var query = scope.ServiceProvider.GetRequiredService<IExecuteQuery>();

        // The result is a header line and then one line per row, every field in double quotes,
        // with lines separated by Environment.NewLine. The three languages come from the seeded
        // data.
        string csv = await query.ExecuteSelectQueryAsync("SELECT Id, Name FROM Languages ORDER BY Id");
        Assert.Equal(["\"Id\",\"Name\"", "\"1\",\"Ukrainian\"", "\"2\",\"Russian\"", "\"3\",\"English\""],
            csv.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        // The count is the number of rows the UPDATE matched. Row 2 counts once even though its
        // value does not change.
        Assert.Equal(1, await query.ExecuteOtherQueryAsync("UPDATE Languages SET Name = Name WHERE Id = 2"));
        // A broken query is not caught by the service; the SqliteException reaches the caller.
        await Assert.ThrowsAsync<SqliteException>(() => query.ExecuteSelectQueryAsync("SELECT nothing FROM NoSuchTable"));
    }
}
