/*
 * Hosts the service menu: it marks the payment receiver as in service mode, sends unauthorized
 * users to the login page and restores the last tab from context. A sidebar tab change either
 * switches the rendered content and records the tab, or starts leaving the menu. The sidebar, a
 * timeout and unloading can all call Exit, and the NeedExitFormMenu flag lets only the first call
 * save settings, clear the context, try a new cassette and load the default page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main;

[Layout(typeof(BaseLayout))]
[Microsoft.AspNetCore.Components.Route("/ServiceMenu/Main")]
public partial class MainMenuPage
{
    // Поточна активна вкладка сервісного меню
    public ServiceMenuTab CurrentTab { get; set; } = ServiceMenuTab.Main;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Set before the authorization check, so it is true even on the redirect path; Dispose
        // resets it.
        PaymentsReceiver.ServiceMenuActive = true;
        ServiceMenuContext.NeedExitFormMenu = true;

        if (!IsAuthorized)
        {
            UIManager.LoadServiceMenuAuthorizationPage();
            return;
        }

        SetServiceMenuTabFromContext();
    }

    public override void Dispose()
    {
        base.Dispose();

        PaymentsReceiver.ServiceMenuActive = false;
    }

    // Обробник події зміни вкладки з сайдбару
    private async Task OnTabChangedAsync(ServiceMenuTab args)
    {
        if (args == ServiceMenuTab.Exit)
        {
            if (!ServiceMenuSettings.UsePopUpForConfirmExitFromServiceMenu)
            {
                Exit();
            }
            else
            {
                // Both the confirm callback and the later callback call Exit, so the menu is left
                // either way; they differ only in the log line.
                UIManager.ShowDialogWindowMessageBox(
                    "Бажаєте вийти з сервісного меню?",
                    7,
                    true,
                    false,
                    async () =>
                    {
                        Logger.LogInformation("Вихід з сервісного меню.");
                        Exit();
                    },
                    null,
                    null,
                    null,
                    async () =>
                    {
                        Logger.LogInformation("Вихід з сервісного меню (не отримано підтвердження виходу).");
                        Exit();
                    },
                    true,
                    false
                );
            }
            // Exit is never assigned to CurrentTab, so the previous tab stays rendered until
            // navigation happens.
            return;
        }

        CurrentTab = args;

        // ToString stores the member name, for example Certificate.
        ServiceMenuContext.SetTabItem(args.ToString());
    }
    public override Task<bool> OnTimeoutAsync()
    {
        Exit();

        return base.OnTimeoutAsync();
    }

    protected void SetServiceMenuTabFromContext()
    {
        string tab = SelectTabItem;

        // Enum.TryParse is case-sensitive here and also accepts numbers: Logs maps to Logs, while
        // 99 parses to an undefined value that the markup renders as the main content.
        if (!string.IsNullOrEmpty(tab) && Enum.TryParse(tab, out ServiceMenuTab parsedTab))
        {
            CurrentTab = parsedTab;
            return;
        }

        // Lowercase fallbacks for two names that fail the case-sensitive parse; any other
        // unmatched name keeps Main.
        if (!string.IsNullOrEmpty(tab))
        {
            if (tab == "encashment")
            {
                CurrentTab = ServiceMenuTab.Encashment;
                return;
            }

            if (tab == "certificate")
            {
                CurrentTab = ServiceMenuTab.Certificate;
            }
        }
    }

    private void Exit()
    {
        // Returns when not authorized, or when exit already ran or was turned off, as the
        // certificate tab does before opening its page.
        if (!ServiceMenuContext.IsAuthorizedValue || !ServiceMenuContext.NeedExitFormMenu)
        {
            return;
        }

        // Cleared first so later calls from the timeout and Unloaded do nothing.
        ServiceMenuContext.NeedExitFormMenu = false;
        SaveSetting();

        ServiceMenuContext.Clear();
        PaymentsReceiver.TryInstallNewCassette();

        UIManager.LoadDefaultPage();
    }

    public override void Unloaded()
    {
        base.Unloaded();

        Exit();
    }
}
