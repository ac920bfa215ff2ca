/*
 * Maps role ids to the set of service menu tabs each role may open and checks whether a given tab
 * is in that set. A null value, a null role or a role id missing from RoleRules allows every tab.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data
{
    public static class RoleRule
    {
        // 1 — тільки головний розділ та робота з двигуном инкасації
        public static Dictionary<int, ServiceMenuTab> RoleRules = new Dictionary<int, ServiceMenuTab>
        {
            {1, ServiceMenuTab.Main | ServiceMenuTab.Encashment }
        };

        public static bool HasFlag(this ServiceMenuTab? value, ServiceMenuTab tab)
        {
            if (!value.HasValue)
                return true;

            // For role 1, Main|Encashment & Logs gives no flags, which is not Logs, so the result
            // is false; & Main gives Main, so it is true. A combined tab argument passes only if
            // all of its flags are present.
            var enumValue = value & tab;
            return enumValue == tab;
        }

        public static bool HasFlag(this int? userRoleId, ServiceMenuTab tab)
        {
            if (!userRoleId.HasValue || !RoleRules.TryGetValue(userRoleId.Value, out var serviceMenuTab))
                return true;

            return serviceMenuTab.HasFlag(tab);
        }
    }
}
