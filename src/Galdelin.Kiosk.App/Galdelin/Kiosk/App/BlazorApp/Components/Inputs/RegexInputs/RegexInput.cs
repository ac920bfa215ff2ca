/*
 * Text input that renders a MaskedInputLite configured from the base input's pattern, mask
 * character, placeholder and state classes. It keeps Content bound two-way and captures the
 * child's reference. Text typed directly raises OnTextChanged, which updates Text and the bound
 * value. Keyboard input arrives through Add, which enforces MaxChars and the full-pattern rule,
 * appends to Content, pushes the new content into the captured MaskedInputLite, clears any error
 * and raises the content-changed notification. The child's full-pattern signal updates
 * IsPatternFull and recomputes completeness.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs
{
    public class RegexInput :BaseInput
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MaskedInputLite>(0);
            __builder.AddComponentParameter(1, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
            __builder.AddComponentParameter(2, "Pattern", DisplayPattern);
            __builder.AddComponentParameter(3, "PatternToken", PatternTokenValue);
            __builder.AddComponentParameter(4, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
            __builder.AddComponentParameter(5, "MaskChar", MaskChar);
            __builder.AddComponentParameter(6, "@* AllowedCharsRegex=@ProcessMask *@", true);
            __builder.AddComponentParameter(7, "PlaceholderText", CueText);
            __builder.AddComponentParameter(8, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            __builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
            __builder.AddComponentParameter(10, "ContainerClass", ContainerClass);
            // The active class follows IsKeyboardTarget, and the error class needs both
            // HighlightHasError and IsError, so an error is highlighted only when the input opts
            // in.
            __builder.AddComponentParameter(11, "Class", Helpers.CssHelper.Combine("w-64", Helpers.CssHelper.IfTrue(IsKeyboardTarget, "is-active"), CssClass, Helpers.CssHelper.IfTrue(HighlightHasError && IsError, "error-input")));
            __builder.AddComponentParameter(12, "Value", Content);
            // Keeps Content in step with edits made inside the masked input itself.
            __builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Content = value));
            __builder.AddComponentParameter(14, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Content));
            // The captured reference is what Add uses to push keyboard input into the masked
            // input. It is null until the first render completes.
            __builder.AddComponentReferenceCapture(15, (value) => { MaskedInput = (MaskedInputLite)value; });
            __builder.CloseComponent();
        }

        protected override bool GetIsComplete()
        {
            return base.GetIsComplete();
        }

        /// <summary>
        /// Text is stored before the bound value is updated and listeners are told, so both see the
        /// new text.
        /// </summary>
        protected async Task OnTextChanged(string args)
        {
            Text = args;

            UpdateBindValue(args);

            await TextChanged.InvokeAsync(Text);
        }

        /// <summary>
        /// Completeness is recomputed only after IsPatternFull is updated, since it may depend on
        /// that flag.
        /// </summary>
        protected async Task OnPatternFullChanged(bool value)
        {
            IsPatternFull = value;
            await UpdateIsComplete();
        }

        public override async Task<bool> Add(string value)
        {
            // The limit is checked against Text, not Content. For example, with MaxChars 4 and
            // Text "1234", the key is rejected and false is returned.
            if (MaxChars is not null && Text?.Length >= MaxChars)
                return false;


            // While the input is not full, any value is appended. Once full, it is appended only
            // if CanProceed accepts the combined content, and otherwise false tells the caller the
            // key was refused.
            if (!IsFull || (IsFull && CanProceed(this.Content + value)))
            {
                this.Content += value;
                // The updated content is pushed into the masked input so its display matches
                // keyboard input. A missing reference is handled by the nullable invoke.
                await (MaskedInput?.OnContentUpdated(Content)).InvokeNullable();
                // The error is cleared before listeners are told the content changed, so they see
                // the input without an error.
                await SetIsError(false);
                await OnContentChegedAsync();

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
