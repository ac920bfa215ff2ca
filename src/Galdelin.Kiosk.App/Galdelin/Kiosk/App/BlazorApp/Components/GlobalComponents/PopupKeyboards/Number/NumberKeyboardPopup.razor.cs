/*
 * Shows a popup for numeric entry. A layout shell gets the footer buttons, an optional logo and
 * the header text through section outlets. The body holds a label, a text box and a number pad,
 * and both controls are given the injected input mediator. After the first render, the input's
 * mask decides whether the pad offers a decimal point. Confirming stores the typed value before
 * the base class closes the keyboard and raises the caller's callback, while back and close store
 * nothing.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Number;

public class NumberKeyboardPopup : PopupKeyboardBase<NumberKeyboardModel>
    {
        private const string CssScope = "b-wkv2ffklyx";

        /// <summary>
        /// One instance is passed to both the text box and the number pad, and UpdateUseDot writes
        /// its UseDot flag, so all three share this state.
        /// </summary>
        [Inject] private IInputMediator InputMediator { get; set; }

        #region Overrides of PopupKeyboardBase<NumberKeyboardModel>

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);

            // Runs only after the first render because Input is assigned by the child's reference
            // capture during rendering and is not set before then.
            if (firstRender)
            {
                UpdateUseDot();
            }
        }

        #endregion

        private void UpdateUseDot()
        {
            // An explicit UseDot on the text box wins, and then the mediator's flag is left
            // untouched. Only an unset value falls through to the mask test.
            if (Input?.UseDot != null)
            {
                return;
            }

            var useDot = false;
            
            try
            {
                // A mask that matches the sample "1.20" turns the dot on. A null mask, an invalid
                // pattern or a null Input all throw inside the try and end as false, so the dot
                // stays off.
                useDot = Regex.IsMatch("1.20", Input.CompleteMask);
            }
            catch (Exception)
            {
                useDot = false;
            }

            InputMediator.UseDot = useDot;
        }
        
        /// <summary>
        /// Back saves nothing. The base call only closes the keyboard and raises Model.OnBack, and
        /// OnClose below does the same with Model.OnClose.
        /// </summary>
        public override async Task OnBack()
        {
            await base.OnBack();
        }

        public override async Task OnNext()
        {
            if (Input != null)
            {
                // Logged before the save, so the entry is recorded even if storing fails. Name and
                // HeaderMessage identify which field was edited.
                Logger.LogInformation($"Збереження введеної інформації: ({Input.Name}) [{HeaderMessage}] => {Input.Content.HideMiddle()}");

                // For a virtual input, Text (not Content) goes into the current payment's
                // variables under BindToProperty, tagged as Input. With no property name or no
                // current payment, nothing is stored.
                if (AttachedInput.IsVirtualComponent)
                {
                    var bindToProperty = AttachedInput.BindToProperty;
                    
                    if (!string.IsNullOrEmpty(bindToProperty) && Payment != null)
                    {
                        Payment.Variables.Update(bindToProperty, Input.Text, VariableType.Input);
                    }
                }
                else
                {
                    // A non-virtual input receives the popup's Content directly, so the field that
                    // opened the popup holds the new value.
                    await AttachedInput.SetContent(Input.Content);
                }
            }

            // Saving comes first because the base call closes the keyboard and raises
            // Model.OnNext, so that handler finds the value already stored.
            await base.OnNext();
        }

        public override async Task OnClose()
        {
            await base.OnClose();
        }

        /// <summary>
        /// The layout gets OnClose for its own close action and renders BuildBody as its Body.
        /// Sequence numbers across these builders are fixed and unique so the renderer can match
        /// frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PopupServicePageLayout>(0);
            builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
            builder.AddAttribute(2, "Body", (RenderFragment)BuildBody);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            // SectionContent blocks render their content into the layout's outlets (footer
            // buttons, header icon, header text) rather than at this spot.
            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFooterButtons);
            builder.CloseComponent();

            // With no logo URL the header icon outlet receives nothing.
            if (!string.IsNullOrEmpty(Model.LogoImageUrl))
            {
                builder.OpenComponent<SectionContent>(12);
                builder.AddComponentParameter(13, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildLogo);
                builder.CloseComponent();
            }

            builder.OpenComponent<SectionContent>(19);
            builder.AddComponentParameter(20, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(header => header.AddContent(22, HeaderMessage)));
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\n\n        ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "stack-panel-vertical keyboard-popup-content-block");
            builder.AddAttribute(26, CssScope);

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "stack-panel-vertical width-660 input-block");
            builder.AddAttribute(29, CssScope);

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, CssScope);
            builder.AddContent(32, LabelMessage);
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n                ");

            builder.OpenComponent<ExtTextBox>(34);
            builder.AddComponentParameter(35, "InputMediator", InputMediator);
            builder.AddComponentParameter(36, "AttachedInput", AttachedInput);
            builder.AddComponentParameter(37, "HighlightHasError", true);
            builder.AddComponentParameter(38, "CssClass", "complete-input");
            // Two-way completeness binding: the text box reports through IsCompleteChanged, which
            // sets InputComplete. The callback has this component as receiver, so the popup
            // re-renders and the Next button's Disabled value, true while incomplete, is read
            // again.
            builder.AddComponentParameter(39, "IsComplete", InputComplete);
            builder.AddComponentParameter(40, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
            // This captured reference is the Input that OnNext saves from and UpdateUseDot
            // inspects.
            builder.AddComponentReferenceCapture(41, value => Input = (ExtTextBox)value);
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(42, "\n\n            ");

            builder.OpenComponent<NumberKeyboard>(43);
            builder.AddComponentParameter(44, "InputMediator", InputMediator);
            builder.AddComponentParameter(45, "IsLightTheme", true);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(6);
            builder.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n            ");
            builder.OpenComponent<NextButton>(9);
            builder.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
            builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.CloseComponent();
        }

        private void BuildLogo(RenderTreeBuilder builder)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "header-logo-image");
            builder.AddAttribute(17, "style", "background-image: " + CssHelper.NormalizeUrl(Model.LogoImageUrl));
            builder.AddAttribute(18, CssScope);
            builder.CloseElement();
        }
    }
