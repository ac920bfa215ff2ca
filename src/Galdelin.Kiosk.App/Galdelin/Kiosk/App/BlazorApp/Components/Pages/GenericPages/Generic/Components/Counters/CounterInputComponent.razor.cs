/*
 * Renders one meter row as three labelled numeric boxes: the previous reading, the current reading
 * and their difference. Text typed into the first two boxes arrives through TextChanged. It is
 * parsed back to a nullable decimal and written into the bound CounterInput. That model then
 * raises a Delta change, which OnSourceUpdated turns into NotifyStateChanged so the difference box
 * is redrawn. Tapping an editable box opens the on-screen keyboard through the UI manager. The
 * difference box is always disabled and only displays Data.Delta.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.Enums;
using System.ComponentModel;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Counters;
public class CounterInputComponent : BaseComponent
{
    /// <summary>
    /// Added as a bare attribute to every element this component emits, so the selectors of its
    /// isolated stylesheet match them.
    /// </summary>
    private const string CssScope = "b-ktzojfdfw6";

    [Inject] public ILanguageContext LanguageContext { get; set; }

    [Inject] public IAppUIManager UIManager { get; set; }

    [Parameter] public CounterInput Data { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // This class subscribes only here, so a Data that is still null at initialization is never
        // listened to.
        if (Data != null)
        {
            Subscribe(Data, OnSourceUpdated);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
    {
        // The CurrentValue and PreviousValue setters both also raise Delta, so filtering on Delta
        // alone catches edits to either reading and skips the other notifications.
        if (args.PropertyName == nameof(CounterInput.Delta))
        {
            NotifyStateChanged();
        }
    }

    protected string TryTranslate(string uid)
    {
        return LanguageContext.Translate(uid, uid);
    }

    protected string? TranslateTag(int uid, string defaultValue = null)
    {
        return LanguageContext.Translate(uid, "Tag", defaultValue);
    }

    private async Task StartKeyboardAsync(BaseInput input)
    {
        await UIManager.ShowKeyboard(input);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered without a model.
        if (Data == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-row");
        builder.AddAttribute(2, CssScope);

        // The previous and current fields share BuildValueField, and each gets its own outer
        // sequence number because both inner regions reuse numbers from zero.
        BuildValueField(builder, 3, "stack previous", 1367, "Попередні показники",
            Data.PreviousValue, value => Data.PreviousValue = value);
        builder.AddMarkupContent(4, "\n\n        ");
        BuildValueField(builder, 5, "stack current", 1368, "Поточні показники",
            Data.CurrentValue, value => Data.CurrentValue = value);
        builder.AddMarkupContent(6, "\n\n        ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "stack delta");
        builder.AddAttribute(9, CssScope);
        BuildLabel(builder, 10, 1369, "Різниця");
        builder.AddMarkupContent(11, "\n            ");
        builder.OpenComponent<ExtTextBox>(12);
        builder.AddComponentParameter(13, "Disabled", true);
        // Delta is null until both readings exist, and it is formatted with N0 while the readings
        // use C2.
        builder.AddComponentParameter(14, "Content", DecimalConverters.ToString(Data.Delta, "N0"));
        builder.AddComponentParameter(15, "Tag", TranslateTag(1369, "Різниця"));
        builder.AddComponentParameter(16, "KeyboardType", KeyboardType.Numeric);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildValueField(RenderTreeBuilder builder, int sequence, string cssClass, int uid, string defaultValue,
        decimal? value, Action<decimal?> setValue)
    {
        // The region makes the inner sequence numbers local, so the same numbering can serve both
        // the previous and current fields without confusing the diff.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, CssScope);
        BuildLabel(builder, 3, uid, defaultValue);
        builder.AddMarkupContent(4, "\n            ");
        builder.OpenComponent<ExtTextBox>(5);
        // Both reading boxes become read-only together when the model is marked IsReadonly.
        builder.AddComponentParameter(6, "Disabled", Data.IsReadonly);
        builder.AddComponentParameter(7, "Tag", TranslateTag(uid, defaultValue));
        builder.AddComponentParameter(8, "KeyboardType", KeyboardType.Numeric);
        builder.AddComponentParameter(9, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
        builder.AddComponentParameter(11, "Text", DecimalConverters.ToString(value, "C2"));
        // Each edit parses the text into a nullable decimal and hands it to the setter passed in,
        // which assigns PreviousValue or CurrentValue on the model.
        builder.AddComponentParameter(12, "TextChanged", EventCallback.Factory.Create<string>(this,
            (string text) => { setValue(DecimalConverters.FromStringToNullable(text)); }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void BuildLabel(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Translate>(0);
        builder.AddComponentParameter(1, "CssClass", "label");
        builder.AddComponentParameter(2, "Uid", uid);
        builder.AddComponentParameter(3, "DefaultValue", defaultValue);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
