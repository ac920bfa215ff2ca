using System.Net.Http.Json;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Services;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;

namespace Galdelin.Kiosk.Tests.Api;

/// <summary>
/// Payment details validation (025's RequisitesValidator) from the program's start, as an input
/// page's Next starts it (PageBase.OnNext: BeginValidateAsync), for a service that validates
/// online: the details go to the processing server stand-in, whose back office knows account
/// 1234 of service 7, and 039's validation handler takes the client on from the answer.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class RequisitesValidationTests
{
    private const int KioskId = 4733;
    private const int ServiceId = 7;

    /// <summary>The account typed into the page, validated; the payment and where the client went.</summary>
    private static async Task<(IClienveldeNix Payment, string Page)> ValidateAsync(ProcessingStandIn server, string account)
    {
        (await server.Http.PostAsJsonAsync("/stub/accounts", new
        {
            ServiceID = ServiceId,
            Props = new Dictionary<string, string> { ["account"] = "1234" },
            Vars = new Dictionary<string, string> { ["client_name"] = "Shevchenko" }
        })).EnsureSuccessStatusCode();
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId, prepare: async app =>
        {
            await using var context = app.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext();
            context.Services.Add(new Service
            {
                Id = ServiceId, Name = "Utilities", EntryPage = Galdelin.Kiosk.Controls.Consts.Pages.BlazorPages.First(), Activated = true, OnlineValidation = true,
                Currency = new Currency { Id = 1, Name = "UAH" }, ServiceGroup = new ServiceGroup { Id = 1, Name = "Utilities" },
                Provider = new Provider { Id = 1, IsActive = true }
            });
            await context.SaveChangesAsync();
        });
        try
        {
            var payments = kiosk.Services.GetRequiredService<IClienveldeNixsContext>();
            Assert.True(await payments.AddAsync(ServiceId, CancellationToken.None));
            IClienveldeNix payment = payments.CurrentItem;
            payment.Variables.Update("account", account, VariableType.Property);
            await kiosk.Services.GetRequiredService<IRequisitesValidator>().BeginValidateAsync();
            return (payment, kiosk.Services.GetRequiredService<IRouterContext>().CurrentPage);
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk);
        }
    }

    [Fact]
    public async Task Details_the_server_knows_pass_with_its_variables_and_the_client_goes_on()
    {
        await using var server = await ProcessingStandIn.StartAsync();
        var (payment, page) = await ValidateAsync(server, "1234");

        var asked = Assert.Single(await server.ReceivedAsync("Payment/Validate"));
        Assert.Equal("1234", (string)asked["Props"]["account"]);
        Assert.Equal(payment.PaymentId, (long)asked["PayID"]);
        Assert.True(payment.IsRequisitesValid);
        Assert.Equal("Shevchenko", payment.Variables.GetFirst("client_name")?.Value?.ToString());
        // The cash flow's next step: the answer did not set need_confirm_full_name to 0, so the
        // client confirms the full name.
        Assert.Equal("/blazor/FullNameConfirm/EnterFullNamePage", page);
    }

    [Fact]
    public async Task Details_the_server_does_not_know_fail_and_the_client_sees_the_failure_page()
    {
        await using var server = await ProcessingStandIn.StartAsync();
        var (payment, page) = await ValidateAsync(server, "9999");

        Assert.Equal("9999", (string)Assert.Single(await server.ReceivedAsync("Payment/Validate"))["Props"]["account"]);
        Assert.False(payment.IsRequisitesValid);
        Assert.Null(payment.Variables.GetFirst("client_name"));
        Assert.Equal("/blazor/validation/failed", page);
    }
}
