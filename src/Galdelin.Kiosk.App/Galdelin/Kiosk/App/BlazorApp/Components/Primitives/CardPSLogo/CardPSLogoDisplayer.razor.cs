/*
 * Picks a card-network logo for one entered detail field and renders it as a CSS-classed div. The
 * icon name is computed once in OnInitialized, so a later change of Detail does not change the
 * logo. Nothing is rendered when no network matches.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CardPSLogo
{
    public class CardPSLogoDisplayer : BaseComponent
    {
        [Parameter]
        public DetailsData Detail { get; set; }

        protected string Icon { get; set; }
        /// <summary>
        /// Static and shared by all instances. Only details with one of these keys are checked.
        /// </summary>
        protected static HashSet<string> CardKeys = new() { "card_number", "acc_number" };

        protected override void OnInitialized()
        {
            base.OnInitialized();
            Icon = GetIcon();
        }

        /// <summary>
        /// Получение названия иконки
        /// </summary>
        public string GetIcon()
        {
            string iconName = string.Empty;
            if (Detail != null)
            {
                if (CardKeys.Contains(Detail.Key))
                {
                    // Spaces are removed first, so a number typed in groups of four still counts
                    // as 16 characters.
                    var value = Detail.Value.RemoveChar(' ');
                    // Only 16-character values are matched, by their first character: 4, 5 or 9
                    // picks a name, and anything else leaves it empty.
                    if (value.Length == 16)
                        switch (value[0])
                        {
                            case '4':
                                iconName = "visa";
                                break;
                            case '5':
                                iconName = "mastercard";
                                break;
                            case '9':
                                iconName = "prostir";
                                break;
                        }

                    // A matched name gets the "-logo-image" suffix to form the CSS class.
                    // Otherwise the empty string is returned, and BuildRenderTree then outputs
                    // nothing.
                    if (!string.IsNullOrEmpty(iconName))
                        return iconName + "-logo-image";
                }
            }

            return iconName;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrEmpty(Icon))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", CssHelper.Combine("card-ps-logo", new[] { Icon, CssClass }));
                builder.AddAttribute(2, "b-9m3zcnsolt");
                builder.CloseElement();
            }
        }
    }
}
