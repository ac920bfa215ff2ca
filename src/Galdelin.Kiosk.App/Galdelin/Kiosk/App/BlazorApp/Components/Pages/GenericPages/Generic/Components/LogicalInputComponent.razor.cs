/*
 * Renders a yes/no field as a translated caption next to a checkbox, and writes each toggle
 * straight back to the field's Value. A null Value is shown as unchecked, and a read-only field
 * disables the checkbox. The component subscribes to the field's property changes so that a
 * ShowInput change causes a re-render.
 */
using Interfaces.Languages;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components
{
    public class LogicalInputComponent : BaseInputComponent<LogicalInput>
    {
        [Inject]
        public ILanguageContext LanguageContext { get; set; }
        // The field is the base's Input parameter; a second [Parameter] of the same name would
        // stop Blazor from setting either.
        public new LogicalInput Input => base.Input;
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Without an Input there is nothing to subscribe to, so the component will not
            // re-render on later ShowInput changes.
            if (Input != null)
            {
                Subscribe(Input, OnSourceUpdated);
            }
        }

        private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Input.ShowInput):
                    StateHasChangedOnUi();
                    break;
            }
        }

        /// <summary>
        /// The key is passed as both the lookup key and the fallback, so an untranslated caption is
        /// shown as the raw key instead of being blank.
        /// </summary>
        protected string TryTranslate(string uid)
        {
		    return LanguageContext.Translate(uid, uid);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Input != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "input-item-block");
                __builder.AddAttribute(2, "b-2nev5cw1y2");
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "input-title");
                __builder.AddAttribute(5, "b-2nev5cw1y2");
                __builder.AddContent(6, TryTranslate(Input.DisplayValue));
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\n        ");
                __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox.CheckBox>(8);
                // Value can be null, for example before the user has answered. GetValueOrDefault
                // turns null into false, so the box starts unchecked.
                __builder.AddComponentParameter(9, "IsChecked", Input.Value.GetValueOrDefault());
                __builder.AddComponentParameter(10, "Disabled", Input.IsReadonly);
                __builder.AddComponentParameter(11, "InnerCssClass", "check-box-logical-input");
                // The first toggle replaces a null Value with true. After that, Value switches
                // between true and false and never returns to null from this widget.
                __builder.AddComponentParameter(12, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => Input.Value = value));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
    }
}
