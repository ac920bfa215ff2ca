/*
 * A header button for the interface language, built on a fixed list of three languages that is
 * narrowed at start-up by LanguageContext.DisabledLanguages. It follows the current culture
 * through the LanguageChanged event. In popup mode it shows the current language and opens a
 * selection popup on click. Otherwise it shows the next language in the list and, on click, logs
 * the change through MediatR and switches LanguageContext to that language. The event subscription
 * made in OnInitializedAsync is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Language;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.Languages;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons.LanguageSelector
{
    public class LanguageButton : BaseButton
    {
        [Parameter]
        public bool UsePopupForSelectLanguage { get; set; } = true;

        [Inject]
        private IMediator Mediator { get; set; }

        /// <summary>
        /// Order matters: NextIndex cycles through this list in sequence, so uk-UA, en-US and ru-RU
        /// wrap back to uk-UA. The field is replaced by a filtered copy during initialization.
        /// </summary>
        private List<LanguageItem> _languages = new List<LanguageItem>()
        {
             new LanguageItem(2593, "УКР", "uk-UA"),
             new LanguageItem(2594, "ENG", "en-US"),
             new LanguageItem(2595, "РУС", "ru-RU")
        };


        [Inject]
        public IUIManager UIManager { get; set; }

        [Inject]
        public ILanguageContext LanguageContext { get; set; }

        /// <summary>
        /// Wraps around the list. With three languages and the current one at index 2, (2 + 1) % 3
        /// gives 0. If the current culture is not in the list, IndexOf returns -1 and the result is
        /// 0, the first language.
        /// </summary>
        private int NextIndex
        {
            get
            {
                var current = _languages.IndexOf(CurrentItem);
                return (current + 1) % _languages.Count;
            }
        }

        /// <summary>
        /// Returns the index of the current item itself, not of a following one.
        /// </summary>
        private int NextVisibleIndex
        {
            get
            {
                return _languages.IndexOf(CurrentItem);
            }
        }

        private LanguageItem VisibleButton => _languages[NextVisibleIndex];

        private LanguageItem NextButton => _languages[NextIndex];
        protected LanguageItem CurrentItem { get; set; }
        protected LanguageItem CurrentVisibleItem { get; set; }

        /// <summary>
        /// Only uk-UA and en-US have label classes. Any other visible culture, or no visible item,
        /// gives an empty string.
        /// </summary>
        protected string BtnLabel
        {
            get
            {
                if (CurrentVisibleItem == null)
                {
                    return string.Empty;
                }

                switch (CurrentVisibleItem.CultureName)
                {
                    case "uk-UA":
                        return "btn-label btn-ua-label";
                    case "en-US":
                        return "btn-label btn-eng-label";

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Filtering must happen before UpdateSelection, because CurrentItem and NextIndex are
        /// looked up in the filtered list. With ru-RU disabled the list has two items, and the next
        /// language alternates between uk-UA and en-US.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _languages = _languages.Where(x => !LanguageContext.DisabledLanguages.Contains(x.CultureName)).ToList();

            LanguageContext.LanguageChanged += LanguageChanged;
            UpdateSelection();
            await base.OnInitializedAsync();
        }

        private void LanguageChanged(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        /// <summary>
        /// Unsubscribing stops LanguageContext from calling UpdateSelection on this component after
        /// it has been removed.
        /// </summary>
        public override void Dispose()
        {
            LanguageContext.LanguageChanged -= LanguageChanged;
            base.Dispose();
        }

        private void UpdateSelection()
        {
            // If LanguageContext is null, the name of the current UI culture is used instead.
            var culture = LanguageContext?.Culture.Name ?? System.Globalization.CultureInfo.CurrentUICulture.Name;

            CurrentItem = _languages.FirstOrDefault(o => o.CultureName == culture);
            // In non-popup mode the button displays the language a click would switch to. With
            // uk-UA current, it shows the en-US item and gets the eng label class.
            // UsePopupForSelectLanguage is read only here, so a changed value takes effect at the
            // next selection update.
            CurrentVisibleItem = UsePopupForSelectLanguage ? CurrentItem : NextButton;
            // The re-render goes through InvokeOnUiAsync because UpdateSelection is also reached
            // from the LanguageChanged event, outside the component's own lifecycle calls.
            InvokeOnUiAsync(() => StateHasChanged());
        }

        private async Task OnClick()
        {
            if (UsePopupForSelectLanguage)
            {
                // The popup handles the choice itself; nothing in this branch changes the
                // language.
                UIManager.ShowLanguageSelectionPopupBox(30);
            }
            else
            {
                // The log entry is sent and awaited before the change. CurrentItem is not updated
                // here; the label changes only when LanguageContext raises LanguageChanged.
                await Mediator.Send(new AddEventLog(EventSource.CashDevice, EventCode.LanguageChangedToRu, $"Мова змінена на: {NextButton.CultureName}"));
                LanguageContext.ChangeLanguage(NextButton.CultureName);
            }
        }


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MainButton>(0);
            __builder.AddComponentParameter(1, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClick)));
            __builder.AddComponentParameter(2, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base btn-right-image header-button-height btn-primary-5-solid header-small-btn ", BtnLabel, CssClass)));
            __builder.AddComponentParameter(3, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
            {
                if (CurrentVisibleItem != null)
                {
                    __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(5);
                    __builder2.AddComponentParameter(6, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(CurrentVisibleItem.Uid));
                    __builder2.AddComponentParameter(7, "DefaultValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(CurrentVisibleItem.DefaultValue));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }
    }
}
