/*
 * Checks two pieces of shell logic on their own, each built directly with a null logger rather
 * than through the host. One test drives a RouterContext through a series of navigations, then
 * reads, filters, pops and resets its page history. The other gives an InputFactory a parameter
 * dictionary holding one service's input parameter tree and reads the input settings derived from
 * it.
 */
using Galdelin.Kiosk.Common.Interfaces.Data;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs.Factory;
using Galdelin.Kiosk.Data.Repository.Services;
using Garvifen.BusinessObjects.CommunalProperties;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Shell;

public class ShellRulesTests
{
    [Fact]
    public void History_keeps_areas_apart_and_leaves_out_the_page_shown_again()
    {
        var router = new RouterContext(NullLogger<RouterContext>.Instance);
        router.Navigate("Communal/CommunalAccountEnter");
        // The same page is shown again, yet after the later steps history holds only one entry for
        // it, as the two pops below show.
        router.Navigate("Communal/CommunalAccountEnter");
        router.Navigate("PhoneNumberVerification/PhoneEnter");
        router.Navigate("FullNameConfirm/EnterFullNamePage");
        router.Navigate("Summary/PaymentSummary", pushCurrentToHistory: false);

        // The area is a page's first path segment. Entries from the two skipped areas are passed
        // over, so the newest entry outside them is the Communal page, returned with the /blazor/
        // prefix.
        Assert.Equal("/blazor/Communal/CommunalAccountEnter", router.GetLastPageHistoryWithSkipAreas("FullNameConfirm", "PhoneNumberVerification"));
        router.RemovePageHistoryAreas("PhoneNumberVerification", "Verification", "FullNameConfirm");
        // A pop gives the page and its area. Once those areas are removed, the Communal page is
        // the only entry left, so the next pop yields (null, null).
        Assert.Equal(("/blazor/Communal/CommunalAccountEnter", "Communal"), router.PopPageFromHistory());
        Assert.Equal((null, null), router.PopPageFromHistory());

        // Going back on an empty history leaves the summary as the current page.
        router.NavigateBack();
        Assert.Equal("/blazor/Summary/PaymentSummary", router.CurrentPage);
        Assert.False(router.IsClearState);
        // ResetState clears the current page and turns IsClearState true.
        router.ResetState();
        Assert.True(router.IsClearState);
        Assert.Null(router.CurrentPage);
    }

    [Fact]
    public void Input_settings_come_from_the_service_s_parameter_of_that_input()
    {
        // The service parameter named Phone carries the input's settings as named children;
        // ChildItems is set through the ITreeItem<int> view of the object.
        var phone = new ClienveldeNixParam { Id = 1, Name = "Phone" };
        ((Galdelin.Kiosk.Common.ITreeItem<int>)phone).ChildItems =
        [
            new ClienveldeNixParam { Id = 2, ParentId = 1, Name = "Mask", StringValue = "+38 (000) 000 00 00" },
            new ClienveldeNixParam { Id = 3, ParentId = 1, Name = "MaxChars", NumberValue = 10 },
            new ClienveldeNixParam { Id = 4, ParentId = 1, Name = "AutoShift", StringValue = "1" },
            new ClienveldeNixParam { Id = 5, ParentId = 1, Name = "Codes", StringValue = "050, 067;073" },
            new ClienveldeNixParam { Id = 6, ParentId = 1, Name = "InputIcon", StringValue = "Person" },
        ];
        // Data maps a service id, here 7, to that service's parameters.
        var parameters = new XmlServiceDictionary(NullLogger<XmlServiceDictionary>.Instance, null)
        {
            Data = new Dictionary<int, Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNixParam[]> { [7] = [phone] },
        };
        var factory = new InputFactory(parameters, null);

        // The factory looks up the parameter named after the input under service 7; IBAN has no
        // parameter there.
        var config = factory.GetInputConfig("Phone", 7);
        var missing = factory.GetInputConfig("IBAN", 7);

        // StringValue "1" becomes AutoShift true, NumberValue gives MaxChars, and "Person" maps to
        // InputIcon.Person.
        Assert.Equal(("+38 (000) 000 00 00", 10, true, InputIcon.Person), (config.Mask, config.MaxChars, config.AutoShift, config.InputIcon));
        // Codes are split on commas and semicolons and trimmed, so "050, 067;073" gives three
        // codes.
        Assert.Equal(["050", "067", "073"], config.Codes);
        // An input with no parameter gets null settings and AutoShift false.
        Assert.Equal((null, null, false, null), (missing.Mask, missing.MaxChars, missing.AutoShift, missing.Codes));
    }
}
