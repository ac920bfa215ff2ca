/*
 * Renders a page that collects two identifiers, each in a masked text box, plus acceptance of
 * terms, and enables Next only when all three are satisfied. The first box takes its mask settings
 * from the inherited InputParamData. The second takes them from a config fetched lazily by the key
 * AdditionalParameter1. Both read their keyboard type as a string from ServiceDictionary and map
 * it through GetKeyboardType. Each box reports completeness through an IsCompleteChanged callback
 * that sets a page flag, and the agreement panel does the same for IsAgreed, so
 * IsNextButtonDisabled, read while the footer is built, reflects the latest flags on each render.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.Controls.Inputs.Factory.Data;
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.TwoAccountParameter;

[Layout(typeof(ServicePageLayout))]
[Route("/TwoAccountParameters/CredentialsEnter")]
public class CredentialsEnter:InputPage
{
    /// <summary>
    /// Added as a valueless attribute to every element this page emits, so all of them carry the
    /// same marker.
    /// </summary>
    private const string ScopeAttribute = "b-nqleik2u3h";

    protected override bool ShowPreInfoMessageBox => true;
    /// <summary>
    /// Set by reference capture during rendering, so both stay null until the first render
    /// completes; Input1 is the first box and Input2 the second.
    /// </summary>
    protected RegexInput Input1 { get; set; }
    protected RegexInput Input2 { get; set; }
    /// <summary>
    /// Written only by the text boxes' IsCompleteChanged callbacks; both start false, so Next
    /// begins disabled.
    /// </summary>
    public bool AgreementIDComplete { get; set; }
    public bool AdditionalParameterComplete { get; set; }
    public readonly string AdditionalParameter1 = "AdditionalParameter1"; 

    private InputParamData _additionalParameter1InputParamData;

    /// <summary>
    /// ??= caches only a non-null result: if InputFactory is null or returns null, the lookup runs
    /// again on the next access, and meanwhile every mask parameter of the second box receives
    /// null.
    /// </summary>
    protected InputParamData AdditionalParameter1InputParamData =>
        _additionalParameter1InputParamData ??=
            InputFactory?.GetInputConfig(AdditionalParameter1, null);

    /// <summary>
    /// Next is enabled only when the terms are accepted and both boxes report complete; for
    /// example, agreed with only the first box complete gives true, so the button stays disabled.
    /// </summary>
    protected override bool IsNextButtonDisabled => !IsAgreed||!AgreementIDComplete||!AdditionalParameterComplete;
    
    public KeyboardType AgreementIDInputType
    {   
        get
        {
            // Read afresh on each access, which happens once per render; the returned string is
            // mapped each time rather than cached.
            string type = ServiceDictionary.GetValue<string>("AgreementID", "KeyboardType");
            return GetKeyboardType(type);
        }
    }
    
    public KeyboardType AdditionalParameter1InputType
    {   
        get
        {
            string type = ServiceDictionary.GetValue<string>("AdditionalParameter1", "KeyboardType");
            return GetKeyboardType(type);
        }
    }
    
    private KeyboardType GetKeyboardType(string type)
    {
        // Matching is an exact, case-sensitive comparison with enum member names: "TextKeyboard"
        // gives TextKeyboard, while "textkeyboard", an unknown name or null falls to the default.
        switch (type)
        {
            case nameof(KeyboardType.NumberKeyboard):
                return KeyboardType.NumberKeyboard;
            case nameof(KeyboardType.TextKeyboard):
                return KeyboardType.TextKeyboard;
            case nameof(KeyboardType.DatePicker):
                return KeyboardType.DatePicker;
            case nameof(KeyboardType.AutoCompleteKeyboard):
                return KeyboardType.AutoCompleteKeyboard;
            default:
                // Every unrecognised value, null included, yields the numeric keyboard, so the
                // method always returns a usable keyboard type.
                return KeyboardType.NumberKeyboard;
        }
    }


    public async Task OnNext()
    {
        await base.OnNext();
    }

    /// <summary>
    /// Each frame gets a fixed sequence number, and Blazor's diff matches frames across renders by
    /// these numbers, so they must stay constant and in increasing order when the markup is edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Footer buttons
        builder.OpenComponent<SectionContent>(0);
        // SectionContent hands its ChildContent to the layout's section with this id, so the
        // buttons appear in the layout's footer rather than inside this page's markup.
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.CloseComponent();
            footer.AddMarkupContent(4, "\n    ");
            footer.OpenComponent<HomeButton>(5);
            footer.CloseComponent();
            footer.AddMarkupContent(6, "\n    ");
            footer.OpenComponent<OfferButton>(7);
            footer.CloseComponent();
            footer.AddMarkupContent(8, "\n    ");
            footer.OpenComponent<NextButton>(9);
            // Read at build time, so Disabled follows the latest completeness and agreement flags
            // whenever the page re-renders.
            footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\n\n");

        // Header text
        builder.OpenComponent<SectionContent>(13);
        // Projects the title into the header's text block section in the same way as the footer
        // buttons.
        builder.AddComponentParameter(14, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(16);
            header.AddComponentParameter(17, "Uid", 216);
            header.AddComponentParameter(18, "DefaultValue", "Номер");
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n\n\n");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "service-page-content-wrapper max-heigth-690");
        builder.AddAttribute(22, ScopeAttribute);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "stack-panel-vertical inputs-block");
        builder.AddAttribute(25, ScopeAttribute);

        // Agreement ID input
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "stack-panel-vertical input-block");
        builder.AddAttribute(28, ScopeAttribute);
        builder.OpenComponent<Translate>(29);
        builder.AddComponentParameter(30, "Uid", 1305);
        builder.AddComponentParameter(31, "DefaultValue", "Введіть CS договору");
        builder.CloseComponent();
        builder.AddMarkupContent(32, "\n            ");
        builder.OpenComponent<ExtTextBox>(33);
        // The first box uses the inherited InputParamData; if that config is null, every mask
        // parameter is passed as null.
        builder.AddComponentParameter(34, "FullMask", InputParamData?.FullMask);
        builder.AddComponentParameter(35, "CompleteMask", InputParamData?.CompleteMask);
        builder.AddComponentParameter(36, "ProcessMask", InputParamData?.ProcessMask);
        builder.AddComponentParameter(37, "MaxChars", InputParamData?.MaxChars);
        builder.AddComponentParameter(38, "DisplayPattern", InputParamData?.DisplayPattern);
        builder.AddComponentParameter(39, "BindToProperty", "acc_number");
        builder.AddComponentParameter(40, "KeyboardType", AgreementIDInputType);
        builder.AddComponentParameter(41, "NeedOpenKeyboard", true);
        builder.AddComponentParameter(42, "Tag", TranslateTag(1307, null));
        builder.AddComponentParameter(43, "Name", InputName);
        builder.AddComponentParameter(44, "CssClass", "");
        builder.AddComponentParameter(45, "IsComplete", AgreementIDComplete);
        // Two-way binding: the box receives the current flag and writes changes back; because this
        // page is the callback receiver, the event goes through the page and the following render
        // recomputes IsNextButtonDisabled.
        builder.AddComponentParameter(46, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, value => AgreementIDComplete = value));
        // The cast matches the ExtTextBox opened above; the reference is then held under the
        // RegexInput type.
        builder.AddComponentReferenceCapture(47, component => Input1 = (ExtTextBox)component);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n\n        ");

        // Additional parameter input
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "stack-panel-vertical input-block");
        builder.AddAttribute(51, ScopeAttribute);
        builder.OpenComponent<Translate>(52);
        builder.AddComponentParameter(53, "Uid", 1304);
        builder.AddComponentParameter(54, "DefaultValue", "Введіть ID договору");
        builder.CloseComponent();
        builder.AddMarkupContent(55, "\n            ");
        builder.OpenComponent<ExtTextBox>(56);
        // The second box takes its settings from the lazily cached AdditionalParameter1 config
        // instead of the inherited one.
        builder.AddComponentParameter(57, "FullMask", AdditionalParameter1InputParamData?.FullMask);
        builder.AddComponentParameter(58, "CompleteMask", AdditionalParameter1InputParamData?.CompleteMask);
        builder.AddComponentParameter(59, "ProcessMask", AdditionalParameter1InputParamData?.ProcessMask);
        builder.AddComponentParameter(60, "MaxChars", AdditionalParameter1InputParamData?.MaxChars);
        builder.AddComponentParameter(61, "DisplayPattern", AdditionalParameter1InputParamData?.DisplayPattern);
        builder.AddComponentParameter(62, "BindToProperty", "additional_parameter1");
        builder.AddComponentParameter(63, "KeyboardType", AdditionalParameter1InputType);
        builder.AddComponentParameter(64, "NeedOpenKeyboard", true);
        builder.AddComponentParameter(65, "Tag", TranslateTag(1306, null));
        // The literal name matches the config and ServiceDictionary key, whereas the first box
        // uses the inherited InputName.
        builder.AddComponentParameter(66, "Name", "AdditionalParameter1");
        builder.AddComponentParameter(67, "CssClass", "");
        builder.AddComponentParameter(68, "IsComplete", AdditionalParameterComplete);
        builder.AddComponentParameter(69, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, value => AdditionalParameterComplete = value));
        builder.AddComponentReferenceCapture(70, component => Input2 = (ExtTextBox)component);
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the inputs block; the outer wrapper stays open so the agreement panel sits inside
        // it, below the inputs.
        builder.CloseElement();
        builder.AddMarkupContent(71, "\n    ");

        // Agreement panel
        builder.OpenComponent<AgreementSmall>(72);
        // Same two-way pattern as the text boxes: accepting or withdrawing the terms updates the
        // inherited IsAgreed and, with it, the Next button state.
        builder.AddComponentParameter(73, "IsAgreed", IsAgreed);
        builder.AddComponentParameter(74, "IsAgreedChanged",
            EventCallback.Factory.Create<bool>(this, value => IsAgreed = value));
        builder.CloseComponent();

        // Closes the outer content wrapper, the first element opened in the page body.
        builder.CloseElement();
    }
}
