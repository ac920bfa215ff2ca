using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.EnterLastDigitsOfCallingNumber
{
    /// <summary>
    /// 'Ввведіть останні 4 цифри номеру, що вам телефонує' page
    /// </summary>
    public partial class EnterLastDigitsOfCallingNumberPage : ClientIdentificationCodeEnterPage
    {
    }
}
