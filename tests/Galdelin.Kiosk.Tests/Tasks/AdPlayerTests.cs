using Galdelin.Kiosk.AdvertisementPlayer.Services.Ads;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The banner choice the ad provider makes from its carousel of the terminal's campaigns.
/// </summary>
public class AdPlayerTests
{
    private static TerminalAd Campaign(int id, long showings, string tags = null, int[] services = null, int daysLeft = 1, params AdPlace[] places) => new()
    {
        AdId = id,
        DateFrom = DateTime.Now.AddDays(-1),
        DateTo = DateTime.Now.AddDays(daysLeft),
        NumberOfShowing = showings,
        Tags = tags,
        Services = [.. services ?? []],
        Data = places.Select((p, i) => new AdData { AdId = id, AdDataId = id * 10 + i, AdPlace = p }).ToList()
    };

    [Fact]
    public void Carousel_prefers_the_service_and_tags_asked_for_rotates_and_drops_spent_or_ended_campaigns()
    {
        var generic = Campaign(1, 10, places: [AdPlace.ScreenSaver, AdPlace.ScreenSaver]);
        var forService = Campaign(2, 1, services: [7], places: AdPlace.ScreenSaver);
        var tagged = Campaign(3, 10, tags: "kids; ", places: AdPlace.ScreenSaver);
        var ended = Campaign(4, 10, daysLeft: -1, places: AdPlace.ValidationWindow);
        var carousel = new AdCarousel([generic, forService, tagged, ended]);

        // A campaign for the service wins over the generic ones, and its only showing is spent.
        Assert.Equal(20, carousel.TakeFor(AdPlace.ScreenSaver, 7, null).Ad.AdDataId);
        Assert.Equal(0, forService.NumberOfShowing);
        // Then the generic campaign's banners take turns.
        Assert.Equal(10, carousel.TakeFor(AdPlace.ScreenSaver, 7, null).Ad.AdDataId);
        Assert.Equal(11, carousel.TakeFor(AdPlace.ScreenSaver, 7, null).Ad.AdDataId);
        Assert.Equal(10, carousel.TakeFor(AdPlace.ScreenSaver, null, null).Ad.AdDataId);
        // Tagged campaigns come first when tags are asked for, and only then.
        Assert.Equal(30, carousel.TakeFor(AdPlace.ScreenSaver, null, ["kids"]).Ad.AdDataId);
        Assert.Equal(7, generic.NumberOfShowing);
        // A campaign past its end date has no banner left to show.
        Assert.False(carousel.ContainsAd(AdPlace.ValidationWindow, null, null));
        Assert.Null(carousel.TakeFor(AdPlace.ValidationWindow, null, null));
        Assert.Equal(3, carousel.Count);
    }
}
