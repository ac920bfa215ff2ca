/*
 * Renders the code entry field for the phone confirmation pages by choosing one of two inner input
 * components and forwarding its own inherited parameters to whichever one is chosen. The mask,
 * pattern and cue values are read from kiosk properties on every render, so a changed property
 * shows up on the next render. Typed text flows back through OnTextChanged into Text, which the
 * code entry pages read when they submit or auto-complete a code.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components
{
    public class CodeInput : BaseInput
    {
        [Inject]
        protected IMediator Mediator { get; set; }
        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }
        /// <summary>
        /// When true, forces the RegexInput branch even if the UseAdvancedInputToEnterCode kiosk
        /// property is off.
        /// </summary>
        [Parameter]
        public bool UseRegexInput { get; set; } = false;
        /// <summary>
        /// Stores the inner component's text in Text before UpdateBindValue, so readers of Text,
        /// such as the page's OnNext and OnInputComplete, see the value the inner input last
        /// reported.
        /// </summary>
        private async Task OnTextChanged(string args)
        {
            Text = args;
            UpdateBindValue(args);
        }
        public bool UseAdvancedInputToEnterCode => KioskPropertyProvider.GetBool(KioskPropertyKeys.UseAdvancedInputToEnterCode);
        public string DisplayPatternValue => KioskPropertyProvider.GetString(KioskPropertyKeys.CreditCardDisplayMask);
        public string FullMaskValue => KioskPropertyProvider.GetString(KioskPropertyKeys.CreditCardDisplayMask);
        public string CompleteMaskValue => KioskPropertyProvider.GetString(KioskPropertyKeys.CreditCardCompleteMask);
        public string ProcessMaskValue => KioskPropertyProvider.GetString(KioskPropertyKeys.CreditCardProcessMask);
        public string CueTextValue => KioskPropertyProvider.GetString(KioskPropertyKeys.CreditCardCueText);

        /// <summary>
        /// Sequence numbers must stay fixed for each source position, as Blazor's diffing requires,
        /// so the two branches use separate ranges: 0 to 13 and 14 to 26.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (UseRegexInput || UseAdvancedInputToEnterCode)
            {
                builder.OpenComponent<RegexInput>(0);
                builder.AddComponentParameter(1, "IsComplete", IsComplete);
                builder.AddComponentParameter(2, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChanged));
                // If the display mask property is null or empty, "******" is passed as the
                // default, which is six positions against four in the other branch.
                builder.AddComponentParameter(3, "DisplayPattern", ValueOrDefault.ForceDefaultIfIsNullOrEmpty(DisplayPatternValue, "******"));
                builder.AddComponentParameter(4, "FullMask", FullMaskValue);
                builder.AddComponentParameter(5, "CompleteMask", CompleteMaskValue);
                builder.AddComponentParameter(6, "ProcessMask", ProcessMaskValue);
                builder.AddComponentParameter(7, "CueText", CueTextValue);
                builder.AddComponentParameter(8, "InputMediator", InputMediator);
                builder.AddComponentParameter(9, "CssClass", CssClass);
                builder.AddComponentParameter(10, "ContainerClass", ContainerClass);
                builder.AddComponentParameter(11, "TextChanged", EventCallback.Factory.Create<string>(this, new Func<string, Task>(OnTextChanged)));
                builder.AddComponentParameter(12, "BindToProperty", BindToProperty);
                builder.AddComponentParameter(13, "InputComplete", EventCallback.Factory.Create(this, InputComplete));
                builder.CloseComponent();
                // Returning here keeps the CreditCardInput below from also being rendered.
                return;
            }

            builder.OpenComponent<CreditCardInput>(14);
            builder.AddComponentParameter(15, "IsComplete", IsComplete);
            builder.AddComponentParameter(16, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChanged));
            // The default pattern here is "****" rather than the six-character one given to
            // RegexInput.
            builder.AddComponentParameter(17, "DisplayPattern", ValueOrDefault.ForceDefaultIfIsNullOrEmpty(DisplayPatternValue, "****"));
            builder.AddComponentParameter(18, "CompleteMask", CompleteMaskValue);
            builder.AddComponentParameter(19, "ProcessMask", ProcessMaskValue);
            // Passes a count of one for DigitCount, a parameter that the RegexInput branch does
            // not set.
            builder.AddComponentParameter(20, "DigitCount", (int?)1);
            builder.AddComponentParameter(21, "InputMediator", InputMediator);
            // Puts the code-input class before the caller's CssClass, while the RegexInput branch
            // passes CssClass unchanged.
            builder.AddComponentParameter(22, "CssClass", CssHelper.Combine("code-input", new[] { CssClass }));
            builder.AddComponentParameter(23, "ContainerClass", ContainerClass);
            builder.AddComponentParameter(24, "TextChanged", EventCallback.Factory.Create<string>(this, new Func<string, Task>(OnTextChanged)));
            builder.AddComponentParameter(25, "BindToProperty", BindToProperty);
            builder.AddComponentParameter(26, "InputComplete", EventCallback.Factory.Create(this, InputComplete));
            builder.CloseComponent();
        }
    }
}
