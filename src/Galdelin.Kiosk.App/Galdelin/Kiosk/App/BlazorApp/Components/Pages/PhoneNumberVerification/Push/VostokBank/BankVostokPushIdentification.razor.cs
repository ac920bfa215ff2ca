/*
 * Page that waits for the customer to approve a card top-up in the Vostok Bank app while a
 * circular timer runs. The inherited page drives the injected poller wrapper.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.VostokBank;

public partial class BankVostokPushIdentification : BasePushPage
{
    [Inject] public Pollers.Wrappers.BankVostokPushPollerWrapper MessagePoller { get; set; }

    /// <summary>
    /// Gives the base page the injected wrapper as its poller.
    /// </summary>
    protected override Pollers.Wrappers.BasePushPollerWrapper Poller => MessagePoller;

    /// <summary>
    /// Two-way bound to the CircleTimer: once it is true, the button for choosing another method is
    /// enabled and the hint is shown.
    /// </summary>
    public bool TimeIsEnd { get; set; } = false;
    
    public bool IsQuestionnairePush { get; set; }
    
    protected override Task OnInitializedAsync()
    {
        // The value is popped, not only read, so the flag applies once; a missing value yields
        // null.
        var isQuestionnairePushValue = ClienveldeNix.PopValueFor("is_questionnaire_push", default(string)!);
        // Only the exact string "1" sets the flag; null or any other text leaves it false.
        IsQuestionnairePush = isQuestionnairePushValue == "1";
        return base.OnInitializedAsync();
    }
    
    protected override void OverrideComponentParams()
    {
        // OnNeedChanges runs only when UseTextHeader is already false; otherwise the parameters
        // are left untouched.
        if (!ComponentParams.UseTextHeader) {
            ComponentParams.UseTextHeader = false;
            ComponentParams.OnNeedChanges();
        }
    }
    
}
