using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Tests.Database;
using MediatR;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The kiosk property provider (AddKioskProviders) as the screens read it: values from the
/// database's kiosk properties, kept until an update of that property clears them.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class KioskPropertiesTests
{
    [Fact]
    public async Task Properties_are_read_converted_and_read_again_after_an_update()
    {
        await using var provider = await ServicesDatabase.BuildAsync();
        var properties = provider.GetRequiredService<IKioskPropertyProvider>();
        var mediator = provider.GetRequiredService<IMediator>();
        int cacheChanged = 0;
        properties.CacheChanged += () => cacheChanged++;

        Assert.True(properties.GetBool(KioskPropertyKeys.SendTokenRequestor, true));
        Assert.Equal(5, properties.GetInt(KioskPropertyKeys.ServiceCardMaxPerUser, 5));

        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.SendTokenRequestor, "1"));
        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.ServiceCardMaxPerUser, "3"));
        Assert.True(cacheChanged >= 2);
        Assert.True(properties.GetBool(KioskPropertyKeys.SendTokenRequestor, false));
        Assert.Equal(3, await properties.GetIntAsync(KioskPropertyKeys.ServiceCardMaxPerUser, 5));

        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.SendTokenRequestor, "true"));
        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.ServiceCardMaxPerUser, "три"));
        Assert.False(properties.GetBool(KioskPropertyKeys.SendTokenRequestor, true));
        Assert.Equal(5, properties.GetInt(KioskPropertyKeys.ServiceCardMaxPerUser, 5));
    }
}
