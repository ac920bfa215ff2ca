/*
 * Shows a fixed pattern as a row of spans over a read-only input. Each token position in Pattern
 * shows either the next typed character or MaskChar, and every other pattern character is shown as
 * a literal. Incoming text, whether from parameters or from the input event, goes through the
 * per-character whitelist in Filter and is cut to the number of tokens in Pattern before it is
 * stored in _raw. RebuildSegments then turns Pattern and _raw into the Seg list that
 * BuildRenderTree draws, using each segment's state as a CSS class suffix. Clicks on the container
 * are forwarded to OnClick.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using CommonExtentions.ExtensionHelpers;

    public class MaskedInput : Microsoft.AspNetCore.Components.Forms.InputBase<string>
    {
        [Parameter] public string Pattern { get; set; } = default!;
        /// <summary>
        /// Each occurrence of this character in Pattern is one typeable position; all other pattern
        /// characters are literals.
        /// </summary>
        [Parameter] public char PatternToken { get; set; } = '*';
        [Parameter] public char MaskChar { get; set; } = '•';

        [Parameter] public string? AllowedCharsRegex { get; set; }

        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }

        [Parameter] public EventCallback<string> OnInputValueChanged { get; set; }
        [Parameter] public EventCallback OnClick { get; set; }

        private string _raw = string.Empty;
        private ElementReference _inputRef;

        /// <summary>
        /// One rendered position: a token carries the character to draw and a state of typed or
        /// masked, and a literal carries its text and the state lit. The state becomes the suffix
        /// of the mi-ch- class.
        /// </summary>
        private sealed class Seg
        {
            public bool IsToken { get; private set; }
            public char CharToRender { get; private set; }
            public string Literal { get; private set; } = string.Empty;
            public string State { get; private set; } = "masked";

            public static Seg Typed(char c) => new() { IsToken = true, CharToRender = c, State = "typed" };
            public static Seg Masked(char c) => new() { IsToken = true, CharToRender = c, State = "masked" };
            public static Seg GetLiteral(char c) => new() { IsToken = false, Literal = c.ToString(), State = "lit" };
        }

        private List<Seg> _segments = new();
        /// <summary>
        /// Number of token characters in Pattern, and therefore the most characters _raw may hold.
        /// </summary>
        private int _capacity = 0;

        /// <summary>
        /// Runs on every parameter set, and capacity is recomputed before the value is filtered and
        /// cut, so a Pattern change always re-caps the stored text. For Pattern ***-*** the
        /// capacity is 6, and a Value of 12345678 becomes 123456.
        /// </summary>
        protected override void OnParametersSet() {
            var val = Value ?? string.Empty;
            _capacity = CountTokens(Pattern, PatternToken);
            _raw = Filter(val, AllowedCharsRegex);

            if (_raw.Length > _capacity)
            {
                _raw = _raw.Substring(0, _capacity);
            }

            RebuildSegments();
            base.OnParametersSet();
        }

        /// <summary>
        /// Applies the same filter and cap as OnParametersSet; when the result equals _raw nothing
        /// is raised, so repeated identical events don't notify listeners.
        /// </summary>
        private void HandleInput(ChangeEventArgs e) {
            var incoming = e?.Value?.ToString() ?? string.Empty;

            var filtered = Filter(incoming, AllowedCharsRegex);

            if (filtered.Length > _capacity)
            {
                filtered = filtered.Substring(0, _capacity);
            }

            if (filtered == _raw)
            {
                return;
            }

            // The new text is stored, copied to Value and reported through both ValueChanged and
            // OnInputValueChanged, and only then turned into segments.
            _raw = filtered;
            Value = _raw;
            ValueChanged.InvokeAsync(Value);
            OnInputValueChanged.InvokeAsync(Value);
            RebuildSegments();
        }

        private void HandleBlur(FocusEventArgs _) {
        }

        private void HandleFocus(FocusEventArgs _) {
        }

        /// <summary>
        /// Walks Pattern once, consuming _raw in order at each token. For Pattern ***-*** and _raw
        /// 12 the segments are typed 1, typed 2, masked, literal -, masked, masked, masked. An
        /// empty Pattern leaves the list empty, so the overlay draws nothing.
        /// </summary>
        private void RebuildSegments() {
            _segments.Clear();

            if (string.IsNullOrEmpty(Pattern))
            {
                return;
            }

            int i = 0;

            foreach (var ch in Pattern)
            {
                if (ch == PatternToken)
                {
                    if (i < _raw.Length)
                    {
                        _segments.Add(Seg.Typed(_raw[i]));
                        i++;
                    }
                    else
                    {
                        _segments.Add(Seg.Masked(MaskChar));
                    }
                }
                else
                {
                    _segments.Add(Seg.GetLiteral(ch));
                }
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty pattern, which sets the cap at zero, so with no Pattern
        /// every value is cut to an empty string.
        /// </summary>
        private static int CountTokens(string pattern, char token) {
            if (string.IsNullOrEmpty(pattern))
            {
                return 0;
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
        /// Each character is tested on its own against the expression, so the expression acts as a
        /// per-character whitelist. IsMatch is unanchored, so with [0-9] the input a1b2 becomes 12.
        /// A null or empty input or expression returns the input unchanged, and an invalid
        /// expression makes the Regex constructor throw.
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
        /// Never reports a parse failure: conversion from a string applies the same filter and cap,
        /// so disallowed characters are dropped rather than flagged.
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
            __builder.AddAttribute(1, "class", "mi-root input-font " + Class);
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Microsoft.AspNetCore.Components.Web.MouseEventArgs, System.Threading.Tasks.Task>(HandleClick)));

            __builder.AddAttribute(4, "b-0gnti62mct");
            __builder.OpenElement(5, "input");
            __builder.AddAttribute(6, "class", "mi-input");
            __builder.AddAttribute(7, "type", "text");
            __builder.AddAttribute(8, "autocomplete", "off");
            __builder.AddAttribute(9, "autocapitalize", "off");
            __builder.AddAttribute(10, "spellcheck", "false");
            // The input holds only the filtered text, while the overlay div below draws the
            // pattern.
            __builder.AddAttribute(11, "value", _raw);
            __builder.AddAttribute(12, "readonly");
            __builder.AddAttribute(13, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new Action<Microsoft.AspNetCore.Components.ChangeEventArgs>(HandleInput)));
            __builder.AddAttribute(14, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, new Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(HandleBlur)));
            __builder.AddAttribute(15, "onfocus", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, new Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(HandleFocus)));

            __builder.AddAttribute(16, "b-0gnti62mct");
            __builder.AddElementReferenceCapture(17, __value => _inputRef = __value);
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\n\n    ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "mi-overlay input-font");
            __builder.AddAttribute(21, "b-0gnti62mct");
            // Token segments get the class mi-ch-typed or mi-ch-masked from their state, and
            // literals get mi-lit.
            foreach (var seg in _segments)
            {
                if (seg.IsToken)
                {
                    __builder.OpenElement(22, "span");
                    __builder.AddAttribute(23, "class", "mi-ch mi-ch-" + seg.State);
                    __builder.AddAttribute(24, "b-0gnti62mct");
                    __builder.AddContent(25, seg.CharToRender);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(26, "span");
                    __builder.AddAttribute(27, "class", "mi-lit");
                    __builder.AddAttribute(28, "b-0gnti62mct");
                    __builder.AddContent(29, seg.Literal);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Raises OnClick only when a handler is attached; the mouse arguments are not passed on.
        /// </summary>
        private async Task HandleClick(MouseEventArgs args) {
            if (OnClick.HasDelegate)
            {
                await OnClick.InvokeAsync();
            }
        }
    }
}
