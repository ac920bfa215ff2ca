using System.Collections.Concurrent;
using System.Reflection;
using Galdelin.Kiosk.AdvertisementPlayer.Services.Ads;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Interfaces.UI;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.KioskConsts.PathData;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Media;
using Interfaces;
using Interfaces.DB;
using MediatR;
using SettingsConfig.Sections;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The banner choice of the ad player's carousel, and the window the start tests hand the program
/// (its start through the program is in TasksStartTests).
/// </summary>
public class AdPlayerTests
{
    /// <summary>
    /// The kiosk's window (the shell's WindowManager) on two monitors: it keeps the calls it gets,
    /// and switching to the main window raises its event, as the shell's does.
    /// </summary>
    public class TwoMonitorWindow : DispatchProxy
    {
        public readonly ConcurrentQueue<string> Calls = new();
        private Func<Task> _switched;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Enqueue($"{method.Name}({string.Join(",", args ?? [])})");
            switch (method.Name)
            {
                case "add_OnSwitchedToMainWindow": _switched += (Func<Task>)args[0]; return null;
                case "remove_OnSwitchedToMainWindow": _switched -= (Func<Task>)args[0]; return null;
                case nameof(IWindowManager.SwitchToMainWindow): _switched?.Invoke(); return null;
                case "get_Monitors": return new List<string> { "1 | 1920x1080", "2 | 1920x1080" };
                case "get_AdvertisementMonitorIndex": return 2;
                case "get_OpenWindowsCount": return 1;
                default: return null;
            }
        }

        public static (IWindowManager Window, TwoMonitorWindow Calls) Create()
        {
            IWindowManager window = DispatchProxy.Create<IWindowManager, TwoMonitorWindow>();
            return (window, (TwoMonitorWindow)(object)window);
        }
    }

    internal static TerminalAd Campaign(int id, long showings, string tags = null, int[] services = null, int daysLeft = 1, params AdPlace[] places) => new()
    {
        AdId = id,
        DateFrom = DateTime.Now.AddDays(-1),
        DateTo = DateTime.Now.AddDays(daysLeft),
        NumberOfShowing = showings,
        IsActive = true,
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
