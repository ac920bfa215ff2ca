/*
 * Renders a titled box: a header paragraph with the Header text above a content-block div that
 * holds ChildContent, with the base CssClass on the outer div and ContentCss on the inner one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents
{
    /// <summary>
    /// Represents a group box component.
    /// </summary>
    public class GroupBox : BaseComponent
    {
        /// <summary>
        /// Gets or sets the header of the group box.
        /// </summary>
        [Parameter]
        public string Header { get; set; } = null!;

        /// <summary>
        /// Gets or sets the CSS class of the content.
        /// </summary>
        [Parameter]
        public string ContentCss { get; set; } = null!;

        /// <summary>
        /// Gets or sets the child content.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; } = null!;

        /// <summary>
        /// Builds the markup of the group box.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The outer div has no class of its own and takes only the base CssClass, which is
            // passed to CssHelper.Combine with an empty base.
            builder.AddAttribute(1, "class", CssHelper.Combine(string.Empty, new[] { this.CssClass }));

            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "header");
            builder.AddContent(4, this.Header);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");

            builder.OpenElement(6, "div");
            // ContentCss is passed after the fixed content-block base, so callers add classes to
            // the content area without replacing content-block.
            builder.AddAttribute(7, "class", CssHelper.Combine("content-block", new[] { this.ContentCss }));
            builder.AddContent(8, this.ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
