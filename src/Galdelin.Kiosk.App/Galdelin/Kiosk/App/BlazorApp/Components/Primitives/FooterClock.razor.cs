/*
 * Renders the kiosk footer strip: two translated labels, the terminal number from the injected
 * kiosk info provider, and the current time as HH:mm. The terminal number and the time are read in
 * OnInitializedAsync, so the first render already shows them. After that first render a script
 * function starts with this instance's element id. Disposal calls the matching stop function with
 * the same id, so each instance's start and stop calls pair up.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives
{
    public class FooterClock : BaseComponent
    {
        /// <summary>
        /// Added as a valueless attribute to every element below so that stylesheet rules scoped to
        /// this attribute match only this component's markup.
        /// </summary>
        private const string Scope = "b-jlei5n774y";

        /// <summary>
        /// Stays null until OnInitializedAsync runs; a null value renders as empty content.
        /// </summary>
        private int? TerminalId;
        private DateTime? Now;
        /// <summary>
        /// A new Guid per instance keeps the id unique when several footers are on the page, since
        /// the script calls receive this id to address their span.
        /// </summary>
        private string ElementId = $"jsFooterClock-{Guid.NewGuid()}";
        [Inject] protected IKioskInfoProvider KioskInfoProvider { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "clock-container " + CssClass);
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "terminal-foter-clock-txt");
            builder.AddAttribute(5, Scope);
            builder.OpenComponent<Translate>(6);
            builder.AddComponentParameter(7, "Uid", 2577);
            builder.AddComponentParameter(8, "DefaultValue", "Термінал");
            builder.CloseComponent();
            builder.CloseElement();
            // Whitespace markup between the inline spans keeps a visible gap between the label,
            // the number sign and the terminal number.
            builder.AddMarkupContent(9, "\n    ");

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "terminal-foter-clock-txt terminal-foter-clock-color foter-clock-number-margin");
            builder.AddAttribute(12, Scope);
            builder.OpenComponent<Translate>(13);
            builder.AddComponentParameter(14, "Uid", 2578);
            builder.AddComponentParameter(15, "DefaultValue", "№:");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n    ");

            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "terminal-foter-number terminal-foter-clock-color foter-clock-teminal-no-margin");
            builder.AddAttribute(19, Scope);
            builder.AddContent(20, TerminalId);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n    ");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "terminal-foter-clock terminal-foter-clock-color");
            builder.AddAttribute(24, "id", ElementId);
            builder.AddAttribute(25, Scope);
            // The format gives 24-hour hours and minutes, e.g. 14:05. A null Now renders nothing.
            builder.AddContent(26, Now?.ToString("HH:mm"));
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            TerminalId = KioskInfoProvider.KioskId;
            Now = DateTime.Now;
            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            Now = DateTime.Now;
            if (firstRender)
            {
                // Runs only on the first render, once the span with ElementId exists in the page,
                // so the script is never started twice for one instance.
                await InvokeJSVoidSafeAsync("startFooterClock", ElementId);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        public override async ValueTask DisposeAsync()
        {
            // Passes the same ElementId as the start call, so only this instance's clock is
            // stopped.
            await InvokeJSVoidSafeAsync("stopFooterClock", ElementId);
            await base.DisposeAsync();
        }
    }

}
