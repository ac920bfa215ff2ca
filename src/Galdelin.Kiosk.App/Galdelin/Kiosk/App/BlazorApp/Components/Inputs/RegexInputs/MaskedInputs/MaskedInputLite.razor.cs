/*
 * Renders a read-only input under an overlay split into two spans. The typed span holds the
 * entered characters and the literals reached so far, and the masked span holds MaskChar for each
 * unfilled token plus the remaining literals. Text arrives through parameters, the input event or
 * OnContentUpdated; it is filtered, cut to the pattern's token count, and then split into the two
 * parts by BuildOverlayParts. UpdateState publishes the results in order as Text, Content and
 * IsPatternFull, raising each only on change. After every render the typed span is scrolled to its
 * end through a script call whose failures are swallowed.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using CommonExtentions.ExtensionHelpers;
    using global::Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Interfaces;
    using global::Galdelin.Kiosk.App.BlazorApp.Helpers;
    using global::Galdelin.Kiosk.Utilities.ExtensionHelpers;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    public class MaskedInputLite : InputBase<string>, IMaskedInput
    {
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        // ----------------------------
        // Parameters
        // ----------------------------
        [Parameter] public string Pattern { get; set; } = default!;
        /// <summary>
        /// Shown in place of the masked part while Value is empty; see MaskedPartValue.
        /// </summary>
        [Parameter] public string? PlaceholderText { get; set; } = default!;
        [Parameter] public char PatternToken { get; set; } = '*';    // * = typed caret token
        [Parameter] public char MaskChar { get; set; } = '•';         // shown in masked remainder

        [Parameter] public string? AllowedCharsRegex { get; set; }    // optional whitelist for keystrokes

        [Parameter] public string? Class { get; set; }
        [Parameter] public string? ContainerClass { get; set; }
        [Parameter] public string? Style { get; set; }

        [Parameter] public bool IsPassword { get; set; }
        [Parameter] public bool EnableHorizontalAutoscroll { get; set; } = true;

        [Parameter] public EventCallback<string> OnInputValueChanged { get; set; }

        [Parameter] public bool IsPatternFull { get; set; }
        [Parameter] public EventCallback<bool> IsPatternFullChanged { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public string Text { get; set; } = string.Empty;

        [Parameter] public string? Content { get; set; }
        [Parameter] public EventCallback<string?> ContentChanged { get; set; }
        [Parameter] public EventCallback OnClick { get; set; }

        /// <summary>
        /// PlaceholderText is involved only while Value is null or empty, where it is combined with
        /// _maskedPart through ForceDefaultIfIsNullOrEmpty; once anything is typed the overlay
        /// always shows _maskedPart.
        /// </summary>
        private string MaskedPartValue
        {
            get => string.IsNullOrEmpty(Value) ? PlaceholderText.ForceDefaultIfIsNullOrEmpty(_maskedPart) : _maskedPart;
        }
        // ----------------------------
        // State
        // ----------------------------
        private string _raw = string.Empty;   // filtered typed content
        /// <summary>
        /// Overlay text up to and including the literals that come before the first unfilled token.
        /// </summary>
        private string _typedPart = string.Empty;
        /// <summary>
        /// Overlay text from the first unfilled token to the end of Pattern; it is empty exactly
        /// when every token is filled.
        /// </summary>
        private string _maskedPart = string.Empty;
        /// <summary>
        /// Last IsPassword value applied, so a change of the flag alone also rebuilds the typed part
        /// for password display.
        /// </summary>
        private bool _isPasswordValue = false;

        private ElementReference _inputRef;   // invisible input
        private ElementReference _typedRef;   // typed span (for autoscroll)

        private int _capacity = 0;            // number of typed tokens from pattern
        /// <summary>
        /// Pattern, token and Value seen at the last parameter set; they let OnParametersSet skip
        /// work when nothing relevant changed.
        /// </summary>
        private string? _lastPattern;
        private char _lastPatternToken;
        private string? _lastValue;

        // ----------------------------
        // Lifecycle
        // ----------------------------
        protected override void OnParametersSet() {
            // Capacity is recomputed only when Pattern or PatternToken differs from the last pair
            // seen.
            if (_lastPattern != Pattern || _lastPatternToken != PatternToken)
            {
                _lastPattern = Pattern;
                _lastPatternToken = PatternToken;
                _capacity = CountTokens(Pattern, PatternToken);
            }

            // Filtering, capping and overlay building happen only when Value changed. A Pattern
            // change on its own updates the capacity but leaves _raw and the overlay as they are
            // until the next Value change.
            if (_lastValue != Value)
            {
                _lastValue = Value;
                var val = Value ?? string.Empty;
                _raw = Filter(val, AllowedCharsRegex);

                if (_raw.Length > _capacity)
                {
                    _raw = _raw.Substring(0, _capacity);
                }

                BuildOverlayParts();
            }

            // The field starts false, so the first parameter set with IsPassword true replaces the
            // typed part through UpdateTypedPart after the overlay was built.
            if (_isPasswordValue != IsPassword)
            {
                _isPasswordValue = IsPassword;
                UpdateTypedPart();
            }
        }

        /// <summary>
        /// Runs after every render, not only the first, so the typed span stays scrolled to its end
        /// as the text grows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender) {
            await base.OnAfterRenderAsync(firstRender);

            if (EnableHorizontalAutoscroll)
            {
                await InvokeJSVoidSafeAsync("scrollToEndByRef", _typedRef);
            }
        }

        // ----------------------------
        // Input Handling
        // ----------------------------
        private void HandleInput(ChangeEventArgs e) {
            var incoming = e?.Value?.ToString() ?? string.Empty;

            // Filter using whitelist (e.g., letters)
            var filtered = Filter(incoming, AllowedCharsRegex);

            // Cap typed length to capacity
            if (filtered.Length > _capacity)
            {
                filtered = filtered.Substring(0, _capacity);
            }

            // If no change, ignore re-render
            if (filtered == _raw)
            {
                return;
            }

            // Value is set locally and both callbacks are raised before the overlay is rebuilt.
            // _lastValue is left as it was, so a later parameter set carrying this same value is
            // processed again by OnParametersSet.
            _raw = filtered;
            Value = _raw;

            ValueChanged.InvokeAsync(Value);
            OnInputValueChanged.InvokeAsync(Value);

            BuildOverlayParts();
        }

        private void HandleBlur(FocusEventArgs _) {
        }

        private void HandleFocus(FocusEventArgs _) {
        }

        /// <summary>
        /// Raises OnClick only when a handler is attached.
        /// </summary>
        private async Task HandleClick() {
            if (OnClick.HasDelegate)
            {
                await OnClick.InvokeAsync();
            }
        }

        // ----------------------------
        // Overlay building
        // ----------------------------
        private void BuildOverlayParts() {
            // Walks Pattern once, keeping literals in the typed part until the first unfilled
            // token and sending everything after it to the masked part. For Pattern ***-*** and
            // _raw 123, the typed part is 123- and the masked part is •••. For _raw 1234, they are
            // 123-4 and ••.
            if (!string.IsNullOrEmpty(Pattern))
            {
                var typed = new StringBuilder();
                var masked = new StringBuilder();

                int i = 0;
                bool maskedStarted = false;

                foreach (var ch in Pattern)
                {
                    if (ch == PatternToken)
                    {
                        if (i < _raw.Length)
                        {
                            typed.Append(_raw[i]);
                            i++;
                        }
                        else
                        {
                            // Once set it stays set for the rest of the walk, so every later
                            // literal goes to the masked part.
                            maskedStarted = true;
                            masked.Append(MaskChar);
                        }
                    }
                    else
                    {
                        // Literal: if still typing zone (no mask part yet), keep in typed
                        if (!maskedStarted)
                        {
                            typed.Append(ch);
                        }
                        else
                        {
                            masked.Append(ch);
                        }
                    }
                }

                _typedPart = typed.ToString();
                _maskedPart = masked.ToString();

                // The change notifications are passed to TaskHelper.RunSync from this synchronous
                // method.
                if (IsPassword)
                {
                    UpdateTypedPart();
                }
                else
                {
                    TaskHelper.RunSync(UpdateState());
                }
            }
            else
            {
                // With no Pattern there are no literals or mask positions: the typed part is just
                // the raw text, or bullets under IsPassword, and _maskedPart is not touched.
                UpdateTypedPart();
            }
        }

        private void UpdateTypedPart() {
            // In password mode each typed character becomes one bullet, so three characters show
            // as •••. This replaces whatever BuildOverlayParts wrote to the typed part, literals
            // included.
            _typedPart = IsPassword ? new string('•', _raw.Length) : _raw;

            TaskHelper.RunSync(UpdateState());
        }

        /// <summary>
        /// The order is fixed: Text first, then Content, then IsPatternFull, each awaited before
        /// the next starts.
        /// </summary>
        private async Task UpdateState() {
            await UpdateText();
            await UpdateContent();
            await UpdateIsPatternFull();
        }

        /// <summary>
        /// Text mirrors the typed part, and the callback is raised only when it differs from the
        /// current Text parameter.
        /// </summary>
        private Task UpdateText() {
            if (_typedPart != Text)
            {
                Text = _typedPart;

                return TextChanged.InvokeAsync(Text);
            }

            return Task.CompletedTask;
        }

        private Task UpdateContent() {
            // Content is the whole overlay string, typed part followed by masked part; for Pattern
            // ***-*** and _raw 123 it is 123-•••.
            var val = _typedPart + _maskedPart;

            if (val != Content)
            {
                Content = val;

                return ContentChanged.InvokeAsync(Content);
            }

            return Task.CompletedTask;
        }


        private Task UpdateIsPatternFull() {
            // Full means nothing is left in the masked part; for Pattern ***-*** that takes six
            // characters.
            var fullPattern = _maskedPart.Length == 0;

            if (fullPattern != IsPatternFull)
            {
                IsPatternFull = fullPattern;

                return IsPatternFullChanged.InvokeAsync(IsPatternFull);
            }

            return Task.CompletedTask;
        }

        // ----------------------------
        // Helpers
        // ----------------------------
        private static int CountTokens(string pattern, char token) {
            // A null or empty pattern returns int.MaxValue, so the length caps never cut anything
            // and input is limited only by the filter.
            if (string.IsNullOrEmpty(pattern))
            {
                return int.MaxValue;
            }

            int count = 0;

            foreach (var c in pattern)
            {
                if (c == token)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Tests each character on its own against the expression and keeps those that match
        /// anywhere, so with [A-Za-z] the input a1b becomes ab. A null or empty input or expression
        /// returns the input unchanged, and an invalid expression makes the Regex constructor
        /// throw.
        /// </summary>
        private static string Filter(string input, string? allowedRegex) {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(allowedRegex))
            {
                return input;
            }

            var re = new Regex(allowedRegex);
            var sb = new StringBuilder(input.Length);

            foreach (var ch in input)
            {
                var s = ch.ToString();
                if (re.IsMatch(s))
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lets outside code replace the value and rerun OnParametersSet, so the new value goes
        /// through the same filter, cap and overlay path. ValueChanged is not raised, and a value
        /// equal to the last one seen changes nothing.
        /// </summary>
        public Task OnContentUpdated(string? value) {
            Value = value;

            OnParametersSet();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Always succeeds: string conversion drops disallowed characters and cuts to capacity
        /// instead of reporting an error.
        /// </summary>
        protected override bool TryParseValueFromString(string value, out string result, out string validationErrorMessage) {
            result = Filter(value ?? string.Empty, AllowedCharsRegex);

            if (result.Length > _capacity)
            {
                result = result.Substring(0, _capacity);
            }

            validationErrorMessage = string.Empty;
            return true;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", CssHelper.Combine("mi-root input-font", new[] { CssHelper.IfFalse(EnableHorizontalAutoscroll, "mi-input-responsive", null), ContainerClass }));
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(HandleClick)));

            __builder.AddAttribute(4, "b-4djgk1r448");
            __builder.OpenElement(5, "input");
            __builder.AddAttribute(6, "class", "mi-input-padding mi-input ");
            __builder.AddAttribute(7, "type", "text");
            __builder.AddAttribute(8, "autocomplete", "off");
            __builder.AddAttribute(9, "autocapitalize", "off");
            __builder.AddAttribute(10, "spellcheck", "false");
            __builder.AddAttribute(11, "value", _raw);
            __builder.AddAttribute(12, "readonly");
            __builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(HandleInput)));
            __builder.AddAttribute(14, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action<FocusEventArgs>(HandleBlur)));
            __builder.AddAttribute(15, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, new Action<FocusEventArgs>(HandleFocus)));

            __builder.AddAttribute(16, "b-4djgk1r448");
            __builder.AddElementReferenceCapture(17, __value => _inputRef = __value);
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\n\n    ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", CssHelper.Combine("mi-input-padding mi-overlay input-font", new[] { Class }));
            __builder.AddAttribute(21, "b-4djgk1r448");
            // Both branches render the same typed and masked spans, with the typed span captured
            // for scrolling; without autoscroll the two are wrapped in a mi-ch-combined span.
            if (EnableHorizontalAutoscroll)
            {
                __builder.OpenElement(22, "span");
                __builder.AddAttribute(23, "class", "mi-ch mi-ch-typed");
                __builder.AddAttribute(24, "b-4djgk1r448");
                __builder.AddElementReferenceCapture(25, __value => _typedRef = __value);
                __builder.AddContent(26, _typedPart);
                __builder.CloseElement();
                __builder.AddMarkupContent(27, "\n            ");
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "mi-ch mi-ch-masked");
                __builder.AddAttribute(30, "b-4djgk1r448");
                __builder.AddContent(31, MaskedPartValue);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "mi-ch-combined");
                __builder.AddAttribute(34, "b-4djgk1r448");
                __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "mi-ch mi-ch-typed");
                __builder.AddAttribute(37, "b-4djgk1r448");
                __builder.AddElementReferenceCapture(38, __value => _typedRef = __value);
                __builder.AddContent(39, _typedPart);
                __builder.CloseElement();
                __builder.OpenElement(40, "span");
                __builder.AddAttribute(41, "class", "mi-ch mi-ch-masked");
                __builder.AddAttribute(42, "b-4djgk1r448");
                __builder.AddContent(43, MaskedPartValue);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Awaits the script call and discards any exception it throws, so a failed scroll never
        /// breaks the render cycle.
        /// </summary>
        protected async ValueTask InvokeJSVoidSafeAsync(string identifier, params object?[]? args) {
            try
            {
                await JS.InvokeVoidAsync(identifier, args);
            }
            catch (Exception)
            {

            }
        }
    }
}
