/*
 * Code-behind for the Mono push confirmation page. The injected MonoPushPollerWrapper is already
 * polling when it arrives, and it is exposed to BasePushPage through the Poller override. On
 * initialization the page reads a questionnaire flag from the client payment to pick the header
 * text. TimeIsEnd is two-way bound to the page's countdown timer, and it enables the
 * choose-another-method button once time runs out.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using static Galdelin.Kiosk.CommonExtentions.ClienveldeNixExtentions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.MonoPush
{
    [Layout(typeof(ServicePageLayout))]
    public partial class MonoPushIdentification : BasePushPage
    {
        [Inject]
        public MonoPushPollerWrapper MessagePoller { get; set; }

        protected override BasePushPollerWrapper Poller => MessagePoller;
        public bool TimeIsEnd { get; set; } = false;
        public bool IsQuestionnairePush { get; set; } = false;

        protected override Task OnInitializedAsync()
        {
          // PopValueFor is given an empty default. Only the exact string "1" turns on the
          // questionnaire text, and the flag is set before the base initialization runs.
          string isQuestionnairePush =  ClienveldeNix.PopValueFor("is_questionnaire_push", "");
            IsQuestionnairePush = isQuestionnairePush == "1";
            return base.OnInitializedAsync();
        }

        protected override void OverrideComponentParams()
        {
            if (ComponentParams.UseTextHeader == false)
            {
                ComponentParams.UseTextHeader = false;
                ComponentParams.OnNeedChanges();
            }
        }
    }
}
