/*
 * Shows the page's values filtered by a search box that an on-screen keyboard types into, with
 * previous and next buttons on either side of the result area. InitPage builds the unfiltered list
 * once from the page data. Every content change of the search input reruns Search, which replaces
 * PagingItems with a new set built from the same source values. The change callback is bound to
 * this page, so Blazor re-renders afterwards, and BuildRenderTree shows one of three states: a
 * prompt while the box is empty, the current page of matches, or a not-found message.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.SelectLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Search;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.CommunalProperties;
using System;
using System.Linq;
using System.Threading.Tasks;
using TranslateLabel = Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.SelectValueSearch
{
    [Layout(typeof(ServicePageHederlessLayout))]
    [Route("/Communal/SelectValueSearchPage")]
    public class SelectValueSearchPage : BaseSelectValuePage
    {
        /// <summary>
        /// The same instance is handed to both SearchInput and TextKeyboard in BuildRenderTree, and
        /// that shared object is the only link between the keyboard and the box on this page.
        /// </summary>
        [Inject]
        public IInputMediator InputMediator { get; set; }
        protected override string BackgroundClass => "comunal-default-background";
        /// <summary>
        /// Set only by the reference capture in BuildRenderTree, so it is null until the first
        /// render has finished; the render reads it through ?. for that reason, while Search reads
        /// it directly and depends on its catch.
        /// </summary>
        protected Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox? Input { get; set; }

        /// <summary>
        /// Page size given to every PagingItems built here, in InitPage and in both branches of
        /// Search, so changing it affects the unfiltered and the filtered lists alike.
        /// </summary>
        private const int ItemsOnPage = 6;

        /// <summary>
        /// Keeps the page data for later searches and wraps each value with the page's input icon;
        /// the Select is deferred, so the wrapping runs against SelectValues only when the sequence
        /// is enumerated.
        /// </summary>
        protected override void InitPage(SelectValuePageData selectValuePageData)
        {
            _selectValuePageData = selectValuePageData;
            var values = _selectValuePageData.SelectValues?.Select(x => new SelectValueData()
            {
                InputIcon = _selectValuePageData.InputIcon,
                Value = x,
            });

            PagingItems = new PagingItems<SelectValueData>(values, ItemsOnPage, this);
        }

        /// <summary>
        /// The passed text is ignored; Search reads Input.Text instead, so results follow what the
        /// input component holds.
        /// </summary>
        private Task SearchTextChangedAsync(string args) => Search();

        /// <summary>
        /// Always completes synchronously; any exception, for example Input still being null, is
        /// logged and leaves the previous PagingItems in place.
        /// </summary>
        private Task Search()
        {
            try
            {
                var searchKey = Input.Text;
                // An empty key rebuilds the full list the same way InitPage does.
                if (string.IsNullOrEmpty(searchKey))
                {
                    var values = _selectValuePageData.SelectValues?.Select(x => new SelectValueData()
                    {
                        InputIcon = _selectValuePageData.InputIcon,
                        Value = x,
                    });

                    PagingItems = new PagingItems<SelectValueData>(values, ItemsOnPage, this);
                    return Task.CompletedTask;
                }

                // Substring match anywhere in x.Value, ignoring case under the invariant culture:
                // the key "an" keeps "Banana" and "ANT" but drops "Cherry". A null SelectValues
                // stays null through both ?. steps.
                var searchedValues = _selectValuePageData.SelectValues?
                    .Where(x => x.Value.IndexOf(searchKey, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    ?.Select(x => new SelectValueData()
                    {
                        InputIcon = _selectValuePageData.InputIcon,
                        Value = x
                    });

                // A new PagingItems is built for every key, so any paging position held by the
                // previous one is dropped.
                PagingItems = new PagingItems<SelectValueData>(searchedValues, ItemsOnPage, this);
            }
            catch (Exception ex) { Logger.Error(ex); }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sequence numbers are fixed literals per source position, which Blazor's diffing depends
        /// on; inside the foreach the same numbers 22 to 24 repeat for every item, as they must.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Fills the layout's footer section with the Back button instead of rendering it
            // inside this page's content.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageHederlessLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(3);
                footer.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "service-page-content-wrapper");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "stack-panel-vertical column-block");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "services-find-result-container");

            // The previous-page arrow is disabled whenever PagingItems reports no earlier page.
            builder.OpenComponent<MainButton>(10);
            builder.AddComponentParameter(11, "CssClass", "btn-base search-service-paging-btn search-service-paging-btn-image btn-left-arrow-image");
            builder.AddComponentParameter(12, "Disabled", !PagingItems.CanPrevious);
            builder.AddComponentParameter(13, "Command", PagingItems.PreviousCommand);
            builder.CloseComponent();

            // On the first render Input is still null, so the prompt is shown until the captured
            // input has content.
            if (string.IsNullOrEmpty(Input?.Content))
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "find-text-result");
                builder.OpenComponent<TranslateLabel>(16);
                builder.AddComponentParameter(17, "CssClass", "");
                builder.AddComponentParameter(18, "Uid", 2785);
                builder.AddComponentParameter(19, "DefaultValue", "Почніть вводити текст для пошуку");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (PagingItems.Items?.Any() == true)
            {
                builder.OpenElement(20, "section");
                builder.AddAttribute(21, "class", "services-block");
                // Each foreach iteration has its own item variable, so every button's callback
                // selects the value it shows.
                foreach (var item in PagingItems.Items)
                {
                    builder.OpenComponent<SelectLiveValueButton>(22);
                    builder.AddComponentParameter(23, "Data", item);
                    builder.AddComponentParameter(24, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectValue(item)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            else
            {
                // Reached when the box has content but no value matched, or the current page holds
                // no items.
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "not-found");
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "find-text-result");
                builder.OpenComponent<TranslateLabel>(29);
                builder.AddComponentParameter(30, "CssClass", "");
                builder.AddComponentParameter(31, "Uid", 2784);
                builder.AddComponentParameter(32, "DefaultValue", "Не знайдено елементів для відображення");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The next-page arrow mirrors the previous one, disabled when there is no later page.
            builder.OpenComponent<MainButton>(33);
            builder.AddComponentParameter(34, "CssClass", "btn-base search-service-paging-btn search-service-paging-btn-image btn-right-arrow-image");
            builder.AddComponentParameter(35, "Disabled", !PagingItems.CanNext);
            builder.AddComponentParameter(36, "Command", PagingItems.NextCommand);
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "stack-panel-vertical input-block");
            // ContentChanged is created with this page as receiver, so after
            // SearchTextChangedAsync completes the page re-renders with the new PagingItems.
            builder.OpenComponent<SearchInput>(39);
            builder.AddComponentParameter(40, "InputMediator", InputMediator);
            builder.AddComponentParameter(41, "HighlightHasError", true);
            builder.AddComponentParameter(42, "CssClass", "");
            builder.AddComponentParameter(43, "EnableHorizontalAutoscroll", true);
            builder.AddComponentParameter(44, "ContentChanged", EventCallback.Factory.Create<string>(this, SearchTextChangedAsync));
            builder.AddComponentParameter(45, "Name", "Search");
            // Stores the rendered input in Input once it exists; Search and the empty check above
            // both read it.
            builder.AddComponentReferenceCapture(46, component => Input = (SearchInput)component);
            builder.CloseComponent();
            builder.CloseElement();

            // Given the same mediator as SearchInput above.
            builder.OpenComponent<TextKeyboard>(47);
            builder.AddComponentParameter(48, "InputMediator", InputMediator);
            builder.CloseComponent();

            // Closes the column block, then the outer content wrapper.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
