using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common.Interfaces.DI;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Intefaces.Factories;
using Interfaces.Statistic;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Tests.Contracts;

/// <summary>The contracts' services as the program's start registers them.</summary>
[Collection("Contracts host")]
public class ContractsStartTests : IDisposable
{
    private readonly WebApplication _app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));

    public void Dispose() => ((IDisposable)_app).Dispose();

    [Fact]
    public void Scoped_service_factory_resolves_each_service_from_a_scope_of_its_own()
    {
        var factory = _app.Services.GetRequiredService<IScopedServiceFactory>();

        var first = factory.Resolve<IOptionsSnapshot<HostOptions>>();
        var second = factory.Resolve<IOptionsSnapshot<HostOptions>>();

        Assert.NotNull(first.Value);
        Assert.NotSame(first, second);
        Assert.Throws<InvalidOperationException>(() => factory.Resolve<ContractsStartTests>());
    }

    [Fact]
    public void Service_resolver_hands_out_the_program_services_and_configures_them()
    {
        var resolver = _app.Services.GetRequiredService<IServiceResolver>();
        ICryptoSystem configured = null;

        var crypto = resolver.Resolve<ICryptoSystem>(c => configured = c);

        Assert.Same(_app.Services.GetRequiredService<ICryptoSystem>(), crypto);
        Assert.Same(crypto, configured);
        Assert.Throws<InvalidOperationException>(() => resolver.Resolve<ContractsStartTests>());
    }

    [Fact]
    public void Crypto_system_hashes_as_the_kiosk_writes_its_md5_strings()
    {
        var crypto = _app.Services.GetRequiredService<ICryptoSystem>();

        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", crypto.GetMD5Hash("abc"));
        Assert.Equal("74ECC6C2166B27291213F09FF598BD01", crypto.GetMD5Hash("Київ"));
    }

    [Fact]
    public void Time_change_notifier_is_one_instance_for_every_system_task()
    {
        var notifier = _app.Services.GetRequiredService<ITimeChangeNotifier>();

        Assert.IsType<TimeChangeNotifier>(notifier);
        Assert.Same(notifier, _app.Services.GetRequiredService<ITimeChangeNotifier>());
    }
}

[CollectionDefinition("Contracts host", DisableParallelization = true)]
public class ContractsHostCollection
{
}
