/*
 * Provides a phone number field rendered as a MaskedInputLite with a fixed display pattern, plus
 * variants that add a completion tick or an operator logo. The masked child reports its text and
 * whether its pattern is full. These feed Text, the bound value, completeness and operator
 * detection. A typed value is accepted only while the pattern is not full and the value matches,
 * or could still grow into, one of the allowed Codes; a mismatch sets the error state. The
 * operator code is derived only when Content is two or three characters long, and
 * OperatorCodeChanged is raised whenever the code changes.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Garvifen.BusinessObjects.Enums;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.Extensions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone
{
    public class PhoneInput : BaseInput
    {
        [Parameter] public override string Tag { get; set; } = "1257";
        /// <summary>
        /// Allowed prefixes. Null or empty disables the prefix check, and null also switches
        /// operator detection to StringHelper.
        /// </summary>
        [Parameter] public IEnumerable<string>? Codes { get; set; }
        [Parameter] public EventCallback<string> OperatorCodeChanged { get; set; }
        [Parameter] public string OperatorCode { get; set; } = string.Empty;

        [Parameter] public override string DisplayPattern { get; set; } = "+38 (000) 000 00 00";
        [Parameter] public override KeyboardType KeyboardType { get; set; } = KeyboardType.PhoneInput;

        /// <summary>
        /// An empty field never counts as complete.
        /// </summary>
        protected override bool EmptyIsComplete => false;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("width-660 dispaly-grid", ContainerClass));
            builder.OpenComponent<MaskedInputLite>(2);
            builder.AddComponentParameter(3, "Pattern", DisplayPattern);
            builder.AddComponentParameter(4, "PatternToken", PatternTokenValue);
            builder.AddComponentParameter(5, "MaskChar", '•');
            builder.AddComponentParameter(6, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, IsPatternFullChanged));
            builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
            builder.AddComponentParameter(9, "AllowedCharsRegex", ProcessMask);
            builder.AddComponentParameter(10, "Class", CssHelper.Combine("w-64",
                CssHelper.IfTrue(IsKeyboardTarget, "is-active"),
                CssClass,
                CssHelper.IfTrue(IsError, "error-input"),
                CssHelper.IfTrue(IsComplete, "complete-input")));
            builder.AddComponentParameter(11, "Value", Content);
            // Keeps Content in step with the masked child's value, which UpdateOperatorCode later
            // reads.
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, EventCallback.Factory.CreateInferred(this, value => Content = value, Content)));
            builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => Content));
            builder.AddComponentReferenceCapture(14, value => MaskedInput = (MaskedInputLite)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Acceptance needs all three: the base rules, a pattern not yet full, and a matching
        /// prefix.
        /// </summary>
        protected override bool CanProceed(string value) => base.CanProceed(value) && !IsPatternFull && CheckCodes(value);

        protected bool CheckCodes(string value)
        {
            if (string.IsNullOrEmpty(value)) return true;
            if (Codes == null || !Codes.Any()) return true;

            // Matching runs in both directions. With code "097", a partial "09" passes because the
            // code starts with it, and "0971" passes because it starts with the code. "05" fails.
            var contains = Codes.Any(code =>
              value.StartsWith(code, StringComparison.Ordinal) ||
              code.StartsWith(value, StringComparison.Ordinal));

            // The error flag mirrors the result, so a matching value also clears an earlier error.
            SetIsError(!contains);
            return contains;
        }

        public override async Task SetContent(string value)
        {
            await base.SetContent(value);
            // Clears the error when a non-empty value leaves Content empty after the base call.
            if (!string.IsNullOrEmpty(value) && string.IsNullOrEmpty(Content))
            {
                await SetIsError(false);
            }
        }

        /// <summary>
        /// Also complete as soon as the masked child reports its pattern full.
        /// </summary>
        protected override bool GetIsComplete() => base.GetIsComplete() || IsPatternFull;

        protected Task IsPatternFullChanged(bool args)
        {
            // The flag is stored before recomputing, because GetIsComplete reads it.
            IsPatternFull = args;
            return UpdateIsComplete();
        }

        protected async Task OnTextChanged(string args)
        {
            Text = args;
            // Operator detection runs last and reads Content, not the incoming text.
            UpdateBindValue(args);
            await UpdateOperatorCode();
        }

        protected async Task UpdateOperatorCode()
        {
            // An empty Content resets the code and always raises the callback. It then falls out
            // at the length check below.
            if (string.IsNullOrEmpty(Content))
            {
                OperatorCode = String.Empty;
                await OperatorCodeChanged.InvokeAsync(OperatorCode);
            }

            // Only two or three characters are examined. Longer input, such as "0971234", keeps
            // the code found earlier.
            if (Content.Length <2 || Content.Length > 3)
            {
                return;
            }

            string operatorCode = string.Empty;

            string inputData = Content;

            if (!string.IsNullOrEmpty(inputData) && inputData.Length >= 2 && inputData.Length <= 3)
            {
                if (Codes?.Any() ?? false)
                {
                    // First code that is a prefix of the input. A non-null but empty Codes leaves
                    // the code empty.
                    operatorCode = Codes.FirstOrDefault(code => inputData.StartsWith(code, StringComparison.Ordinal)) ?? string.Empty;

                }
                else if (Codes == null)
                {
                    operatorCode = StringHelper.GetOperatorCode(inputData); 

                }
            }

            // The callback is raised only when the detected code differs from the current one.
            if (OperatorCode != operatorCode)
            {
                OperatorCode = operatorCode;
                await OperatorCodeChanged.InvokeAsync(OperatorCode);
            }
        }

        public override void SetParrentParms(BaseInput input)
        {
            // Inherits the allowed codes and pattern from a parent PhoneInput. An empty parent
            // pattern falls back to the default one.
            if (input as PhoneInput is { } phone)
            {
                Codes = phone.Codes;
                DisplayPattern = Galdelin.Kiosk.Utilities.ExtensionHelpers.ValueOrDefault.ForceDefaultIfIsNullOrEmpty(phone.DisplayPattern, "+38 (000) 000 00 00");
            }
        }

        protected override char DefaultPatternChar => '0';
    }

    /// <summary>
    /// Same masked field as PhoneInput inside an input-container wrapper, with a tick element
    /// appended once complete.
    /// </summary>
    public class PhoneInputComplete : PhoneInput
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("input-container", ContainerClass, CssHelper.IfTrue(IsComplete, "complete-input")));
            builder.OpenComponent<MaskedInputLite>(2);
            builder.AddComponentParameter(3, "Pattern", DisplayPattern);
            builder.AddComponentParameter(4, "PatternToken", PatternTokenValue);
            builder.AddComponentParameter(5, "MaskChar", '•');
            builder.AddComponentParameter(6, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, IsPatternFullChanged));
            builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this,  OnClickHandler));
            builder.AddComponentParameter(9, "AllowedCharsRegex", ProcessMask);
            builder.AddComponentParameter(10, "Class", CssHelper.Combine("w-64",
                CssHelper.IfTrue(IsKeyboardTarget, "is-active"),
                CssClass,
                CssHelper.IfTrue(IsError, "error-input"),
                CssHelper.IfTrue(IsComplete, "complete-input")));
            builder.AddComponentParameter(11, "Value", Content);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, EventCallback.Factory.CreateInferred(this, value => Content = value, Content)));
            builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => Content));
            builder.AddComponentReferenceCapture(14, value => MaskedInput = (MaskedInputLite)value);
            builder.CloseComponent();
            // The tick depends on IsComplete at render time, so it appears and disappears as
            // completeness changes.
            if (IsComplete)
            {
                builder.AddMarkupContent(15, "<div class=\"complete-tick\"></div>");
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the masked field followed by an operator logo displayer.
    /// </summary>
    public class PhoneInputWithOperatorLogos : PhoneInput
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("width-660 input-container", CssClass));
            builder.OpenComponent<MaskedInputLite>(2);
            builder.AddComponentParameter(3, "Pattern", DisplayPattern);
            builder.AddComponentParameter(4, "PatternToken", PatternTokenValue);
            builder.AddComponentParameter(5, "MaskChar", '•');
            builder.AddComponentParameter(6, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, IsPatternFullChanged));
            builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            builder.AddComponentParameter(8, "AllowedCharsRegex", ProcessMask);
            builder.AddComponentParameter(9, "Class", CssHelper.Combine("w-64",
                CssHelper.IfTrue(IsKeyboardTarget, "is-active"),
                CssHelper.IfTrue(IsError, "error-input"),
                CssHelper.IfTrue(IsComplete, "complete-input")));
            builder.AddComponentParameter(10, "Value", Content);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, EventCallback.Factory.CreateInferred(this, value => Content = value, Content)));
            builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => Content));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n    ");
            builder.OpenComponent<Primitives.MobilleOperatorLogo.MobilleOperatorLogoDisplayer>(14);
            builder.AddComponentParameter(15, "CssClass", "operator-logo");
            // The logo follows OperatorCode on each render, so a newly detected operator shows
            // after the next re-render.
            builder.AddComponentParameter(16, "OperatorCode", OperatorCode);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
