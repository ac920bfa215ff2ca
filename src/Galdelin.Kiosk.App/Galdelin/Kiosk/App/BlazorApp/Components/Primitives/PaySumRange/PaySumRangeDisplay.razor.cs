/*
 * Shows the minimum and maximum payment side by side, each under a translated caption and
 * formatted as currency. Explicit PayMin and PayMax parameters take precedence; otherwise the
 * values come from the current payment of the injected payments context. At initialization the
 * component subscribes to that payment's property changes. It re-renders through the base UI
 * helper only when PayMin, PayMax or the property the maximum is read from is reported as changed.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaySumRange
{
    public class PaySumRangeDisplay : BaseComponent
    {
        [Inject]
        protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        /// <summary>
        /// This is read on every access, so each render uses whatever item the context holds at
        /// that moment.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        [Parameter]
        public decimal? PayMax { get; set; }

        [Parameter]
        public decimal? PayMin { get; set; }

        /// <summary>
        /// Without a parameter, the maximum is VerificationMaxPossibleCashWithoutComissionToShow of
        /// the current payment. With neither a parameter nor a payment, the value is null and is
        /// passed as is to the formatter below.
        /// </summary>
        public decimal? PayMaxValue => PayMax ?? ClienveldeNix?.VerificationMaxPossibleCashWithoutComissionToShow;
        public decimal? PayMinValue => PayMin ?? ClienveldeNix?.PayMin;

        /// <summary>
        /// Holds the names of the payment properties whose change notifications trigger a
        /// re-render. nameof yields the bare property names, which are compared with
        /// PropertyChangedEventArgs.PropertyName.
        /// </summary>
        protected readonly HashSet<string> PropsToUpdateUi = new HashSet<string>
        {
            nameof(ClienveldeNix.PayMin),
            nameof(ClienveldeNix.PayMax),
            nameof(ClienveldeNix.VerificationMaxPossibleCashWithoutComissionToShow)
        };
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("display-container", CssClass));
            __builder.AddAttribute(2, "b-jg5oglpzkm");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "display-column");
            __builder.AddAttribute(5, "b-jg5oglpzkm");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(6);
            __builder.AddComponentParameter(7, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2340));
            __builder.AddComponentParameter(8, "DefaultValue", "Мінімальний платіж");
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\n        ");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "sum-block");
            __builder.AddAttribute(12, "b-jg5oglpzkm");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(13);
            __builder.AddComponentParameter(14, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2341));
            __builder.AddComponentParameter(15, "DefaultValue", "{0:C} грн");
            // The nullable decimal is boxed as the format argument for the translated template, so
            // a missing minimum reaches the Translate component as null.
            __builder.AddComponentParameter(16, "FormatParam", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(PayMinValue));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\n    <div class=\"split-line\" b-jg5oglpzkm></div>\n    ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "display-column");
            __builder.AddAttribute(20, "b-jg5oglpzkm");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(21);
            __builder.AddComponentParameter(22, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2342));
            __builder.AddComponentParameter(23, "DefaultValue", "Максимальний платіж");
            __builder.CloseComponent();
            __builder.AddMarkupContent(24, "\n        ");
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "sum-block");
            __builder.AddAttribute(27, "b-jg5oglpzkm");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(28);
            __builder.AddComponentParameter(29, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2343));
            __builder.AddComponentParameter(30, "DefaultValue", "{0:C} грн");
            // Follows the same pattern as the minimum column, with its own caption and format
            // uids.
            __builder.AddComponentParameter(31, "FormatParam", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(PayMaxValue));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The payment current at this moment is the one subscribed. A later change of the
            // context's CurrentItem is picked up on the next render, but it is not subscribed here
            // again.
            Subscribe(ClienveldeNix, OnSourceUpdated);
        }

        private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
        {
            // Any other property change, including a null or empty property name, is ignored and
            // causes no re-render.
            if (PropsToUpdateUi.Contains(args.PropertyName))
            {
                StateHasChangedOnUi();
            }
        }
    }
}
