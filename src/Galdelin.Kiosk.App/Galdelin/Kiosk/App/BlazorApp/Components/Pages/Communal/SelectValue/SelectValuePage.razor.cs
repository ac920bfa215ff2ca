/*
 * Lists the page's values one page at a time as tappable buttons, with a found count, a title and
 * a search button that opens the search page with the same page data. The list and its paging come
 * from PagingItems in the base page; this class only lays them out into the layout's footer,
 * header text and header info sections and its own content block. The footer paging buttons and
 * the hint under the list depend on the same ShowNavigationsButtons flag, so exactly one of them
 * appears. Selection goes through OnSelectValue, and the next button stays disabled until
 * InputComplete is set.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.SelectLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using System.Threading.Tasks;
using TranslateLabel = Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.SelectValue
{
    [Layout(typeof(ServicePageLayout))]
    [Route("/Communal/SelectValuePage")]
    public class SelectValuePage : BaseSelectValuePage
    {
        [Inject]
        public IInputMediator InputMediator { get; set; }
        protected override string BackgroundClass => "comunal-default-background";
        protected RegexInput? Input { get; set; }
        public bool InputComplete { get; set; }
        /// <summary>
        /// The next button stays disabled while InputComplete is false, which is its default.
        /// </summary>
        protected override bool IsNextButtonDisabled => !InputComplete;

        /// <summary>
        /// Hands the current _selectValuePageData to the search page, so it filters the same values
        /// and keeps the same icon, header and title.
        /// </summary>
        protected Task OnSearchClick()
        {
            UIManager.LoadCommunalSelectValueSearchPage(_selectValuePageData, true);
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The Back button is always placed in the footer; the paging pair follows only when
            // ShowNavigationsButtons is true.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(3);
                footer.CloseComponent();
                if (PagingItems.ShowNavigationsButtons)
                {
                    footer.OpenElement(4, "div");
                    footer.AddAttribute(5, "class", "stack-panel-horizontal paging-btns");

                    footer.OpenComponent<MainButton>(6);
                    footer.AddComponentParameter(7, "CssClass", "btn-base paging-communal-button paging-up-communal-button btn-paging-communal-up-image");
                    footer.AddComponentParameter(8, "Command", PagingItems.PreviousCommand);
                    // Up and down stay visible at the list ends but are disabled when PagingItems
                    // cannot move further.
                    footer.AddComponentParameter(9, "Disabled", !PagingItems.CanPrevious);
                    footer.CloseComponent();

                    footer.OpenComponent<MainButton>(10);
                    footer.AddComponentParameter(11, "CssClass", "btn-base paging-communal-button paging-down-communal-button btn-paging-communal-down-image");
                    footer.AddComponentParameter(12, "Command", PagingItems.NextCommand);
                    footer.AddComponentParameter(13, "Disabled", !PagingItems.CanNext);
                    footer.CloseComponent();

                    footer.CloseElement();
                }
            }));
            builder.CloseComponent();

            // When Header is null, key "2316" and the default label are used; when Header is set,
            // it serves as both the translation key and its fallback.
            builder.OpenComponent<SectionContent>(14);
            builder.AddComponentParameter(15, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenElement(17, "span");
                header.AddAttribute(18, "class", "translate-text");
                header.AddContent(19, Translate(_selectValuePageData?.Header ?? "2316", _selectValuePageData?.Header ?? "П.І.Б. Платника"));
                header.CloseElement();
            }));
            builder.CloseComponent();

            // Fills the layout's header info block with a translated hint and a fixed arrow image.
            builder.OpenComponent<SectionContent>(20);
            builder.AddComponentParameter(21, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(info =>
            {
                info.OpenElement(23, "div");
                info.AddAttribute(24, "class", "header-info-block select-value-header-info-block segoe-print select-value-header-info-text");
                info.OpenComponent<TranslateLabel>(25);
                info.AddComponentParameter(26, "Uid", 2711);
                info.AddComponentParameter(27, "DefaultValue", "Натисніть, щоб продовжити");
                info.CloseComponent();
                // Raw markup from a constant string; only the CSS classes decide its look.
                info.AddMarkupContent(28, "<div class=\"base-logo-image arrow-down-left-img w32-h32\"></div>");
                info.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "service-page-content-wrapper stack-panel-vertical max-heigth-690");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "stack-panel-horizontal header-selector");

            // Found-count label; the number beside it is PagingItems.ItemsCount, read through ?.
            // so a null PagingItems renders no count.
            builder.OpenComponent<TranslateLabel>(33);
            builder.AddComponentParameter(34, "CssClass", "count-comumn-name");
            builder.AddComponentParameter(35, "Uid", 2710);
            builder.AddComponentParameter(36, "DefaultValue", "Знайдено:");
            builder.CloseComponent();

            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "count-comumn");
            builder.AddContent(39, PagingItems?.ItemsCount);
            builder.CloseElement();

            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "title-colum");
            // Title is both the translation key and the fallback, with a default label only as the
            // fallback when Title is null.
            builder.AddContent(42, Translate(_selectValuePageData?.Title, _selectValuePageData?.Title ?? "Оберіть П.І.Б. Платника:"));
            builder.CloseElement();

            // The search button calls OnSearchClick with this page as receiver.
            builder.OpenComponent<MainButton>(43);
            builder.AddComponentParameter(44, "CssClass", "btn-base btn-page-size btn-secondary-2-border btn-w82-h82 small-search-btn header-search");
            builder.AddComponentParameter(45, "OnClickAction", EventCallback.Factory.Create(this, OnSearchClick));
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "stack-panel-vertical column-block");

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "stack-panel-vertical select-buttons-container");
            // Unlike the count above, this reads PagingItems.Items without a null check; each
            // iteration's own item is bound to its button's callback.
            foreach (var item in PagingItems.Items)
            {
                builder.OpenComponent<SelectLiveValueButton>(50);
                builder.AddComponentParameter(51, "Data", item);
                builder.AddComponentParameter(52, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectValue(item)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // When there are no paging buttons, this hint block takes their place under the list.
            if (!PagingItems.ShowNavigationsButtons)
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "footer-arrow-block stack-panel-vertical segoe-print");
                builder.AddMarkupContent(55, "<div class=\"base-logo-image arrow-up-green-bold-img w30-h29\"></div>");
                builder.OpenComponent<TranslateLabel>(56);
                builder.AddComponentParameter(57, "Uid", 2712);
                builder.AddComponentParameter(58, "DefaultValue", "оберіть, щоб продовжити");
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Closes the column block, then the outer content wrapper.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
