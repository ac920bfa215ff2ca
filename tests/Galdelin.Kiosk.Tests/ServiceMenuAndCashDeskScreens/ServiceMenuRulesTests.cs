/*
 * Checks through the HasFlag extension on a nullable role id that role 1 sees only some tabs,
 * while any other role or none sees all.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

public class ServiceMenuRulesTests
{
    [Fact]
    public void Main_menu_shows_role_1_only_its_tabs_and_every_tab_to_other_roles()
    {
        int? encashmentRole = 1, otherRole = 7, noRole = null;

        Assert.True(encashmentRole.HasFlag(ServiceMenuTab.Main));
        Assert.True(encashmentRole.HasFlag(ServiceMenuTab.Encashment));
        Assert.False(encashmentRole.HasFlag(ServiceMenuTab.Logs));
        Assert.False(encashmentRole.HasFlag(ServiceMenuTab.Devices));
        // With a combined mask, every tab in it must be allowed; Settings is not, so this is false
        // although Main is.
        Assert.False(encashmentRole.HasFlag(ServiceMenuTab.Main | ServiceMenuTab.Settings));

        // Role 7 and a missing role both get every tab.
        Assert.True(otherRole.HasFlag(ServiceMenuTab.Settings));
        Assert.True(noRole.HasFlag(ServiceMenuTab.Certificate));
    }
}
