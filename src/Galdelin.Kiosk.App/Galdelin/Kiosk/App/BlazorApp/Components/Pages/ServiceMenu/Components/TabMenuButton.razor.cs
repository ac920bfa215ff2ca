/*
 * Renders one tab of the service menu as a button with an icon, an optional count badge and a
 * label, and hides it entirely when the current user's role does not allow that tab. The parent
 * passes both the tab this button stands for and the currently selected tab. The button marks
 * itself active when the two match and reports its own tab back through OnTabClick when pressed.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    using System.Threading.Tasks;
    using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
    using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;
    using Galdelin.Kiosk.App.BlazorApp.Helpers;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    /// <summary>
    /// Tab button of the service menu.
    /// </summary>
    public class TabMenuButton : BaseButton
    {
        /// <summary>
        /// Gets or sets icon image url.
        /// </summary>
        [Parameter]
        public string ImgSrc { get; set; } = null!;

        /// <summary>
        /// Gets or sets current active tab.
        /// </summary>
        [Parameter]
        public ServiceMenuTab CurrentTab { get; set; }

        /// <summary>
        /// Gets or sets current menu.
        /// </summary>
        [Parameter]
        public ServiceMenuTab Tab { get; set; }

        /// <summary>
        /// Gets or sets callback on click.
        /// </summary>
        [Parameter]
        public EventCallback<ServiceMenuTab> OnTabClick { get; set; }

        /// <summary>
        /// Gets or sets items count.
        /// </summary>
        [Parameter]
        public int ItemCount { get; set; }

        /// <summary>
        /// Gets the active status of the tab.
        /// </summary>
        public bool IsActive => this.CurrentTab == this.Tab;

        /// <summary>
        /// Gets or sets the role id of the current user.
        /// </summary>
        [Parameter]
        public int? UserRoleId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the tab is visible based on user role.
        /// </summary>
        public bool IsVisible => RoleRule.HasFlag(this.UserRoleId, this.Tab);

        /// <summary>
        /// Gets the CSS class for the button based on its active state.
        /// </summary>
        /// <returns>The CSS class for the button.</returns>
        public string GetButtonClass()
        {
            // Only the selected tab gets active, and every other tab gets an empty string. Either
            // value is passed to CssHelper.Combine together with CssClass.
            if (!this.IsActive)
            {
                return string.Empty;
            }

            return "active";
        }

        private async Task OnClicked(MouseEventArgs args)
        {
            // The tab is reported to the parent first and the base OnClick runs afterwards, so the
            // parent already has the new tab when the general click handling runs. Without a
            // listener, only OnClick runs.
            if (this.OnTabClick.HasDelegate)
            {
                await this.OnTabClick.InvokeAsync(this.Tab);
            }

            await this.OnClick(args);
        }

        /// <summary>
        /// Builds the markup of the tab button.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Visibility comes from RoleRule.HasFlag with the user's role id and this tab. When it
            // is false nothing is rendered, so the tab cannot be clicked either.
            if (!this.IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", CssHelper.Combine("tab-menu-button", new[] { this.CssClass, this.GetButtonClass() }));
            // Blazor leaves out a boolean attribute whose value is false, so the button is
            // disabled only when Disabled is true.
            builder.AddAttribute(2, "disabled", this.Disabled);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnClicked));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "icon-wrapper");
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", this.ImgSrc);
            builder.AddAttribute(8, "draggable", "false");
            builder.CloseElement();

            // A count of zero or less shows no badge.
            if (this.ItemCount > 0)
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "badge");
                builder.AddContent(11, this.ItemCount);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Non-empty Text takes precedence, and ChildContent is rendered only when Text is null
            // or empty.
            if (!string.IsNullOrEmpty(this.Text))
            {
                builder.AddContent(12, this.Text);
            }
            else
            {
                builder.AddContent(13, this.ChildContent);
            }

            builder.CloseElement();
        }
    }
}
