using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Data;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Galdelin.Kiosk.Tests.Contracts;

/// <summary>The rules the contracts' types carry for the parts that use them.</summary>
public class ContractsRulesTests
{
    [Fact]
    public void Time_change_notifier_reports_a_set_clock_and_not_its_ticking()
    {
        DateTime utc = new(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        TimeSpan elapsed = TimeSpan.Zero;
        using var notifier = new TimeChangeNotifier(() => utc, () => elapsed, Timeout.InfiniteTimeSpan);
        int raised = 0;
        notifier.TimeChanged += (_, _) => raised++;

        utc += TimeSpan.FromSeconds(1.5);
        elapsed += TimeSpan.FromSeconds(1);
        notifier.Check();
        Assert.Equal(0, raised);

        utc += TimeSpan.FromHours(1);
        elapsed += TimeSpan.FromSeconds(1);
        notifier.Check();
        notifier.Check();
        Assert.Equal(1, raised);

        utc -= TimeSpan.FromMinutes(10);
        notifier.Check();
        Assert.Equal(2, raised);
    }

    [Fact]
    public void Result_holds_either_the_value_or_the_error_it_was_made_from()
    {
        Result<IClienveldeNixParam, string> ok = new ClienveldeNixParam { Id = 1 };
        Result<IClienveldeNixParam, string> error = "Сервис не найден";

        Assert.True(ok.TryGetSuccess(out var value));
        Assert.Equal(1, value.Id);
        Assert.False(ok.IsError);
        Assert.False(error.TryGetSuccess(out var none));
        Assert.Null(none);
        Assert.True(error.IsError);
        Assert.Equal("Сервис не найден", error.Error);
    }

    [Fact]
    public void Validation_answer_writes_a_variable_by_name_into_the_returned_variables()
    {
        var answer = new OutValidateArgs { ValidateResult = true };

        answer["message_box_error_validation_message"] = "limit";
        answer["message_box_error_validation_message"] = "limit exceeded";

        Variable message = Assert.Single(answer.Vars);
        Assert.Equal("limit exceeded", message.Value);
        Assert.Equal("limit exceeded", answer["message_box_error_validation_message"]);
        Assert.Null(answer["absent"]);
    }

    [Fact]
    public void Service_parameters_with_children_are_complex_after_the_tree_is_built()
    {
        var parameters = new List<ClienveldeNixParam>
        {
            new() { Id = 1, Name = "Codes" },
            new() { Id = 2, ParentId = 1, Name = "Code", StringValue = "4149" },
            new() { Id = 3, Name = "EntryPage", StringValue = "Mobile" },
        };

        var roots = parameters.GenerateTree().Cast<IClienveldeNixParam>().ToList();

        Assert.Equal(new[] { 1, 3 }, roots.Select(p => p.Id));
        Assert.True(roots[0].IsComplex);
        Assert.Equal("4149", Assert.Single(roots[0].ChildItems).StringValue);
        Assert.False(roots[1].IsComplex);
    }

    [Fact]
    public void Modules_named_by_the_publishers_are_the_ones_the_payments_receiver_checks()
    {
        Assert.Equal(NotificationModuleType.Network, NotificationModuleType.Connection);
        Assert.Equal(NotificationModuleType.Network, NotificationModuleType.NetworkServer);
        Assert.Equal(NotificationModuleType.Payments, NotificationModuleType.PaymentModule);
        Assert.NotEqual(NotificationModuleType.Server, NotificationModuleType.Network);
    }
}
