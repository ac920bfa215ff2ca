using System.Reactive.Linq;
using System.Reflection;
using AutoMapper;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.ClientServices;
using Interfaces.Statistic;
using MediatR;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// The services screens' catalogue (048's ClientServicesContext) over the kiosk's data requests:
/// the requests are answered from a list kept here, as the services handler answers from the
/// database. The data mapper's Service and Button profiles are held out of the build (issue 4), so
/// the two maps the catalogue uses are made here by name.
/// </summary>
public class ServiceCatalogueTests
{
    private static Service Service(int id, int group, int? button = null) =>
        new() { Id = id, Name = $"s{id}", ServiceGroupId = group, ParentButtonId = button, GroupPriority = 0 };

    /// <summary>The data requests, answered from the lists as the services handler answers them.</summary>
    public class Data : DispatchProxy
    {
        public List<Service> Services { get; } = new();
        public List<Button> Buttons { get; } = new();
        public int Reads { get; private set; }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            object answer = args[0] switch
            {
                GetServices => Services.ToList(),
                GetButtons => Buttons,
                GetServiceRates => new List<ServiceRate> { new() { Id = 3, PaymentsCount = 7 } },
                GetServiceGroups => new List<ServiceGroup> { new() { Id = 1, Name = "Mobile" }, new() { Id = 12, Name = "Communal" } },
                GetTopButtons => new List<Service> { Services.Single(x => x.Id == 5) },
                _ => null,
            };
            if (args[0] is GetServices)
                Reads++;
            var result = typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]);
            return result.Invoke(null, [answer]);
        }
    }

    [Fact]
    public async Task Catalogue_pages_follow_the_display_context_and_are_read_again_after_a_services_update()
    {
        var data = (Data)(object)DispatchProxy.Create<IMediator, Data>();
        data.Services.AddRange([Service(1, 1), Service(2, 1, 10), Service(3, 1, 10), Service(4, 12), Service(5, 1)]);
        data.Buttons.Add(new Button { Id = 10, Name = "Operators", ServiceGroupId = 1 });
        var mapper = new MapperConfiguration(cfg =>
        {
            cfg.CreateMap<Service, ClientService>();
            cfg.CreateMap<Button, ClientServiceButton>().ForMember(x => x.Services, m => m.Ignore()).ForMember(x => x.ChildItems, m => m.Ignore());
        }).CreateMapper();
        var theme = DispatchProxy.Create<IPageThemeService, RemoteCommandsTests.Server>();
        var context = new ClientServicesContext((IMediator)(object)data, mapper, theme,
            DispatchProxy.Create<IClienveldeNixsContext, RemoteCommandsTests.Server>(),
            DispatchProxy.Create<IStatisticAccounter, RemoteCommandsTests.Server>());

        Assert.Equal(["Mobile", "Communal"], (await context.GroupInfos.FirstAsync()).Select(x => x.Name));
        Assert.Equal(5, (await context.FistTopService.FirstAsync()).Id);
        // The home page, the most paid first (the button, through its service 3), the first top
        // service apart.
        Assert.Equal([10, 1, 4], (await context.Services.FirstAsync()).Select(x => x.Id));

        context.DisplayContext.ChangeGroupId(12);
        Assert.Equal([4], (await context.Services.FirstAsync()).Select(x => x.Id));
        Assert.Contains(((RemoteCommandsTests.Server)(object)theme).Calls, c => c.Name == nameof(IPageThemeService.SetBackgroundClass));

        // The button's page: its services, the most paid first.
        context.DisplayContext.ChangeGroupId(1);
        context.DisplayContext.ChangeButtonId(10);
        Assert.Equal(10, (await context.CurrentButton.FirstAsync()).Id);
        Assert.Equal([3, 2], (await context.Services.FirstAsync()).Select(x => x.Id));

        context.DisplayContext.Reset();
        data.Services.Add(Service(6, 1));
        await context.Handle(new ServicesUpdated(), CancellationToken.None);
        Assert.Equal([10, 1, 4, 6], (await context.Services.FirstAsync()).Select(x => x.Id));
        Assert.Equal(2, data.Reads);
    }
}
