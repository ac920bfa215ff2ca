/*
 * Renders a five-row touch keyboard for typing email addresses by building the Blazor render tree
 * by hand instead of from markup. BuildRenderTree wraps the whole layout in a cascading
 * KeyboardKeysParams value, so every nested TextKeyboardButton receives the shared shift and
 * alternate-layer state. BuildKeyboard then lays out the rows through small helpers that each emit
 * one button. Each row reads IsAlternate, IsCapsed and IsShifted from that state or the base class
 * on every render, so toggling a layer or shift changes which keys and images appear. Sequence
 * numbers are fixed per position, and loops space them four apart so every key keeps its own slot
 * across renders.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;

public class EmailKeyboard : TextKeyboard
{
    /// <summary>
    /// Added with no value to every div this class renders, so styles bound to this attribute match
    /// them.
    /// </summary>
    private const string ScopeAttribute = "b-lnifltt2hh";
    /// <summary>
    /// Whitespace markup put between keys so the rendered HTML has the same spacing between inline
    /// elements; InnerKeyGap does the same inside the bottom row.
    /// </summary>
    private const string KeyGap = "\n            ";
    private const string InnerKeyGap = "\n                ";
    private const string RowGap = "\n\n        ";
    /// <summary>
    /// Placeholder cell that keeps the row's width when a key is hidden in the alternate layer.
    /// </summary>
    private const string EmptyKey = "<div class=\"text-key-empty-disabled\" b-lnifltt2hh></div>";

    /// <summary>
    /// Arrays fix the left-to-right order of each row; BuildKeyboard's sequence arithmetic assumes
    /// their lengths (10, 10, 7, 7), so resizing one means shifting the hard-coded sequences after
    /// its loop.
    /// </summary>
    private static readonly Key[] DigitKeys =
        { Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9, Key.D0 };

    private static readonly Key[] TopLetterKeys =
        { Key.Q, Key.W, Key.E, Key.R, Key.T, Key.Y, Key.U, Key.I, Key.O, Key.P };

    private static readonly Key[] MiddleLetterKeys =
        { Key.S, Key.D, Key.F, Key.G, Key.H, Key.J, Key.K };

    private static readonly Key[] BottomLetterKeys =
        { Key.Z, Key.X, Key.C, Key.V, Key.B, Key.N, Key.M };

    #region Parameters

    /// <summary>
    /// Both default to en-US unless the parent sets them.
    /// </summary>
    [Parameter] public override string Language { get; set; } = "en-US";
    [Parameter] public override string LockedLanguage { get; set; } = "en-US";

    #endregion

    #region Cycle

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The cascading value exposes the shared key state to every button inside the keyboard;
        // the buttons must stay within ChildContent to receive it.
        builder.OpenComponent<CascadingValue<KeyboardKeysParams>>(0);
        builder.AddComponentParameter(1, "Value", KeyboardKeysParams);
        // Passing the method as the fragment means the layout is rebuilt from the current state on
        // each render.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildKeyboard);
        builder.CloseComponent();
    }

    #endregion

    #region Methods

    private void BuildKeyboard(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", CssHelper.Combine("keyboard-container", new[] { CssHelper.IfTrue(IsLightTheme, "keyboard-light", null) }));
        builder.AddAttribute(5, ScopeAttribute);

        // Digits row
        OpenRow(builder, 6);
        // Each key takes three sequence numbers (component, KeyData, CssClass) and its gap takes
        // the fourth; for i = 9 the key uses 45–47 and the gap 48, so the erase button starts at
        // 49.
        for (var i = 0; i < DigitKeys.Length; i++)
        {
            AddKey(builder, 9 + i * 4, DigitKeys[i], "text-key-dark-light");
            builder.AddMarkupContent(12 + i * 4, KeyGap);
        }
        builder.OpenComponent<TextKeyboardButton>(49);
        builder.AddComponentParameter(50, "KeyAction", KeyAction.ClearLast);
        builder.AddComponentParameter(51, "CssClass", "text-key-dark-light text-key-double");
        // Label comes from the Translate component, with the given text as fallback when no
        // translation is found for the uid.
        builder.AddAttribute(52, "TextFragment", Translated(53, 2274, "Стерти"));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(56, RowGap);

        // Top letters row
        OpenRow(builder, 57);
        // Same four-step spacing: the last letter starts at 96 and its gap is 99, so the bracket
        // keys start at 100.
        for (var i = 0; i < TopLetterKeys.Length; i++)
        {
            AddKey(builder, 60 + i * 4, TopLetterKeys[i], "text-key-dark");
            builder.AddMarkupContent(63 + i * 4, KeyGap);
        }
        AddKey(builder, 100, Key.OemBracketLeft, "text-key-dark-light");
        builder.AddMarkupContent(103, KeyGap);
        AddKey(builder, 104, Key.OemBracketRight, "text-key-dark-light");
        builder.CloseElement();
        builder.AddMarkupContent(107, RowGap);

        // Middle letters row
        OpenRow(builder, 108);
        // In the alternate layer the A slot is filled with a blank cell so the other keys keep
        // their columns.
        if (KeyboardKeysParams.IsAlternate)
        {
            builder.AddMarkupContent(111, EmptyKey);
        }
        else
        {
            AddKey(builder, 112, Key.A, "text-key-dark");
        }
        // Last iteration (i = 6) starts at 139 with its gap at 142, leaving 143–146 for the
        // four-parameter L key.
        for (var i = 0; i < MiddleLetterKeys.Length; i++)
        {
            AddKey(builder, 115 + i * 4, MiddleLetterKeys[i], "text-key-dark");
            builder.AddMarkupContent(118 + i * 4, KeyGap);
        }
        // Uses the overload that also passes an AlternateValue to the button.
        AddKey(builder, 143, Key.L, "$", "text-key-dark");
        builder.AddMarkupContent(147, KeyGap);
        AddKey(builder, 148, Key.OemSemicolon, "&", "text-key-dark-light");
        builder.AddMarkupContent(152, KeyGap);
        // Value keys send a literal string rather than a Key entry.
        AddValueKey(builder, 153, "\"", "^", "text-key-dark-light");
        builder.AddMarkupContent(157, KeyGap);
        AddKey(builder, 158, Key.Underscore, "text-key-dark-light");
        builder.CloseElement();
        builder.AddMarkupContent(161, RowGap);

        // Bottom letters row
        OpenRow(builder, 162);
        // The alternate layer hides shift and every bottom-row key, leaving two blank cells.
        if (KeyboardKeysParams.IsAlternate)
        {
            builder.AddMarkupContent(165, EmptyKey + InnerKeyGap + EmptyKey);
        }
        else
        {
            builder.OpenComponent<TextKeyboardButton>(166);
            builder.AddComponentParameter(167, "KeyAction", KeyAction.Shift);
            // Shift gets an extra class while caps lock is on.
            builder.AddComponentParameter(168, "CssClass", CssHelper.Combine("shift-btn text-key-dark-light", new[] { CssHelper.IfTrue(IsCapsed, "capsed-btn", null) }));
            builder.AddAttribute(169, "ChildContent", (RenderFragment)(arrowBuilder =>
            {
                arrowBuilder.OpenElement(170, "div");
                // Arrow image switches when caps lock or a one-shot shift is active, so either
                // state looks pressed.
                arrowBuilder.AddAttribute(171, "class", CssHelper.IfTrue(IsCapsed || KeyboardKeysParams.IsShifted, "arrow-up-secondary-3-image", "arrow-up-white-image"));
                arrowBuilder.AddAttribute(172, ScopeAttribute);
                arrowBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(173, InnerKeyGap);
            // Letters start at 174 and end at 198 with a gap at 201, so the comma key starts at
            // 202.
            for (var i = 0; i < BottomLetterKeys.Length; i++)
            {
                AddKey(builder, 174 + i * 4, BottomLetterKeys[i], "text-key-dark");
                builder.AddMarkupContent(177 + i * 4, InnerKeyGap);
            }
            AddKey(builder, 202, Key.OemComma, "text-key-dark-light");
            builder.AddMarkupContent(205, InnerKeyGap);
            AddKey(builder, 206, Key.OemPeriod, "text-key-dark-light");
            builder.AddMarkupContent(209, InnerKeyGap);
            AddKey(builder, 210, Key.OemQuotes, CssHelper.Combine("text-key-dark-light", new[] { CssHelper.IfFalse(IsUaLang, "text-key-dark-light", null) }));
            builder.AddMarkupContent(213, InnerKeyGap);
            AddValueKey(builder, 214, "?", "%", "text-key-dark-light");
        }
        builder.CloseElement();
        builder.AddMarkupContent(218, RowGap);

        // Domains row
        OpenRow(builder, 219);
        builder.OpenComponent<TextKeyboardButton>(222);
        builder.AddComponentParameter(223, "KeyAction", KeyAction.ChangeAlternate);
        // Layer toggle is marked active while the alternate layer is shown.
        builder.AddComponentParameter(224, "CssClass", CssHelper.Combine("text-key-language text-key-dark-light", new[] { CssHelper.IfTrue(KeyboardKeysParams.IsAlternate, "text-key-active", null) }));
        builder.AddAttribute(225, "ChildContent", Translated(226, 1699, "123!"));
        builder.CloseComponent();
        builder.AddMarkupContent(229, KeyGap);
        AddValueKey(builder, 230, "@", "text-key-dark-light");
        builder.AddMarkupContent(233, KeyGap);
        // Domain keys insert the whole domain text in one tap; the wider ones carry double-key.
        AddValueKey(builder, 234, "gmail.com", "text-key-dark-light double-key text-key-small");
        builder.AddMarkupContent(237, KeyGap);
        AddValueKey(builder, 238, "ukr.net", "text-key-dark-light double-key text-key-small");
        builder.AddMarkupContent(241, KeyGap);
        AddValueKey(builder, 242, "icloud.com", "text-key-dark-light double-key text-key-small");
        builder.AddMarkupContent(245, KeyGap);
        AddValueKey(builder, 246, "meta.ua", "text-key-dark-light double-key text-key-small");
        builder.AddMarkupContent(249, KeyGap);
        AddValueKey(builder, 250, "i.ua", "text-key-dark-light text-key-small");
        builder.CloseElement();

        // Closes the container div opened at the start of this method.
        builder.CloseElement();
    }

    /// <summary>
    /// Uses three consecutive sequence numbers, so callers leave two free numbers after the one
    /// they pass before the row's first child.
    /// </summary>
    private static void OpenRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "keyboard-row");
        builder.AddAttribute(sequence + 2, ScopeAttribute);
    }

    /// <summary>
    /// Button data comes from the base class's Keys lookup for the given Key; three sequence
    /// numbers are used.
    /// </summary>
    private void AddKey(RenderTreeBuilder builder, int sequence, Key key, string cssClass)
    {
        builder.OpenComponent<TextKeyboardButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "KeyData", Keys[key]);
        builder.AddComponentParameter(sequence + 2, "CssClass", cssClass);
        builder.CloseComponent();
    }

    /// <summary>
    /// Same as the three-parameter form but with an AlternateValue, using four sequence numbers.
    /// </summary>
    private void AddKey(RenderTreeBuilder builder, int sequence, Key key, string alternateValue, string cssClass)
    {
        builder.OpenComponent<TextKeyboardButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "KeyData", Keys[key]);
        builder.AddComponentParameter(sequence + 2, "AlternateValue", alternateValue);
        builder.AddComponentParameter(sequence + 3, "CssClass", cssClass);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a button from a literal Value string instead of Keys data, so it needs no instance
    /// state and is static.
    /// </summary>
    private static void AddValueKey(RenderTreeBuilder builder, int sequence, string value, string cssClass)
    {
        builder.OpenComponent<TextKeyboardButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "CssClass", cssClass);
        builder.CloseComponent();
    }

    private static void AddValueKey(RenderTreeBuilder builder, int sequence, string value, string alternateValue, string cssClass)
    {
        builder.OpenComponent<TextKeyboardButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "AlternateValue", alternateValue);
        builder.AddComponentParameter(sequence + 3, "CssClass", cssClass);
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a fragment instead of rendering right away, so it can be handed to a button as label
    /// content; its sequence numbers count in the builder that later runs it.
    /// </summary>
    private static RenderFragment Translated(int sequence, int uid, string defaultValue) => builder =>
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        builder.CloseComponent();
    };

    #endregion
}
