/*
 * Provides a single-language choice button, the shared LanguageItem type and two factory lists of
 * the supported languages. LanguageBtn shows a translated name from its LanguageItem and adds a
 * flag class for Ukrainian or English. The factory's short-label list matches the one
 * LanguageButton holds. The second list has the same cultures with different Uids and full
 * language names.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Language
{
    public class LanguageBtn : BaseButton
    {
        [Parameter]
        public LanguageItem Data { get; set; }
        /// <summary>
        /// Flag classes exist only for uk-UA and en-US. ru-RU, any other culture and a null Data
        /// all get an empty string.
        /// </summary>
        protected string BtnLabel
        {
            get
            {
                if (Data == null)
                {
                    return string.Empty;
                }

                switch (Data.CultureName)
                {
                    case "uk-UA":
                        return "language-btn-ua-flag";
                    case "en-US":
                        return "language-btn-eng-flag";

                    default:
                        return string.Empty;
                }
            }
        }


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MainButton>(0);
            __builder.AddComponentParameter(1, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            __builder.AddComponentParameter(2, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base btn-right-image header-button-height btn-primary-5-solid language-btn ",BtnLabel, CssClass)));

            __builder.AddComponentParameter(3, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // Without Data the button still renders, but it has no text.
                if (Data != null)
                {
                    __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(5);
                    __builder2.AddComponentParameter(6, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(Data.Uid));
                    __builder2.AddComponentParameter(7, "DefaultValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Data.DefaultValue));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }
    }


    /// <summary>
    /// Each call returns a new list, so a caller can filter or reorder its copy without affecting
    /// other callers.
    /// </summary>
    public static class LanguageFactory
    {
        public static List<LanguageItem> CreateDefaultLanguages()
        {
            return new List<LanguageItem>()
            {
                new LanguageItem(2593, "УКР", "uk-UA"),
                new LanguageItem(2594, "ENG", "en-US"),
                new LanguageItem(2595, "РУС", "ru-RU")
            };
        }

        /// <summary>
        /// Same cultures in the same order as CreateDefaultLanguages, but with separate Uids and
        /// full names as default text, so the two sets are translated independently.
        /// </summary>
        public static List<LanguageItem> CreateDefaultLanguagesBtns()
        {
            return new List<LanguageItem>()
            {
                new LanguageItem(2590, "Українська", "uk-UA"),
                new LanguageItem(2591, "English", "en-US"),
                new LanguageItem(2592, "Русский", "ru-RU")
            };
        }
    }

    /// <summary>
    /// All three values are set once in the constructor and have no setters. Uid selects the
    /// translation and DefaultValue is passed to Translate alongside it. CultureName is the key
    /// compared against the current culture and the disabled-language list.
    /// </summary>
    public class LanguageItem
    {
        public int Uid { get; }
        public string DefaultValue { get; }
        public string CultureName { get; }

        public LanguageItem(int uid, string defaultValue, string cultureName)
        {
            this.Uid = uid;
            this.DefaultValue = defaultValue;
            this.CultureName = cultureName;
        }
    }
}
