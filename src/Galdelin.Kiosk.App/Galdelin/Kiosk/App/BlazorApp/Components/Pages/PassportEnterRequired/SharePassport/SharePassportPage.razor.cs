/*
 * Renders the identity-document entry screen. The page picks passport or ID-card mode from its
 * parameters, fills the layout's header, info and footer sections, and builds the matching input
 * plus an on-screen keyboard in the body. The input reports completeness through a callback that
 * sets InputComplete, which enables the Next button, and its component reference is captured into
 * Input. The document-type radio group writes PassportType directly, so changing the choice
 * re-renders the body with the other input. Both inputs and the keyboard share the base page's
 * InputMediator.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.PassportSelect;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Controls.Context.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using SegmentedInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.SegmentedRegexInput.SegmentedRegexInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PassportEnterRequired.SharePassport;

/// <summary>
/// Представляє сторінку введення посвідчення особи або ID-картки.
/// <para>
/// В залежності від типу (перейшла <see cref="PassportType"/> з
/// <see cref="NeedToSharePassport.NeedToSharePassportPopup"/>), відображається
/// відповідний режим введення: паспорт (серія+номер) або ID-картка (9 цифр).
/// Після введення валідного документу — перехід на наступну сторінку послуги.
/// </para>
/// </summary>
[Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
[Route("/PassportEnterRequired/SharePassportPage")]
public class SharePassportPage : InputPage
{
    /// <summary>
    /// Вказує, що сторінка передачі документа не втручається в стек навігації.
    /// </summary>
    public override bool PushPageToHistory { get; set; } = false;

    /// <inheritdoc />
    protected override bool IsNextButtonDisabled => !InputComplete;

    /// <summary>
    /// Обраний тип документа (паспорт або ID-картка) для відображення у UI.
    /// </summary>
    protected PassportType PassportType { get; set; }

    /// <summary>
    /// Параметри сторінки (Fallback для <see cref="PassportType"/>).
    /// </summary>
    protected SharePassportPageParams Params => PageParamsBase as SharePassportPageParams;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        base.OnInitialized();

        // The `as` cast in Params gives null when no parameters were passed or they are of another
        // type, and both cases fall back to passport mode. For example, parameters carrying
        // PassportType.IDCard open card mode, while missing parameters open passport mode.
        PassportType = Params?.PassportType ?? PassportType.Passport;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each section helper uses its start number and the next two, and the header translations
        // take the three after that (16–18, 23–25). Starting at 0, 13, 20 and 27 therefore keeps
        // the ranges apart. Sequence numbers must stay fixed per call site so Blazor's diffing can
        // match frames between renders.
        AddSection(builder, 0, ServicePageLayout.FooterButtonsSection, BuildFooterButtons);
        AddSection(builder, 13, ServiceHeader.HeaderTextBlockSection,
            header => AddTranslate(header, 16, 2974, "ПАСПОРТ АБО ID КАРТКА"));
        AddSection(builder, 20, ServiceHeader.SubHeaderTextBlockSection,
            subHeader => AddTranslate(subHeader, 23, 2975, "Оберіть та введіть один з документів"));
        // The radio selector goes into the layout's info block rather than the page body, yet it
        // still writes this page's PassportType, so a choice there re-renders the body below.
        AddSection(builder, 27, ServicePageLayout.HeaderInfoBlockSection, BuildDocumentTypeSelector);

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "service-page-content-wrapper max-heigth-690");

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "stack-panel-vertical column-block");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "stack-panel-vertical input-block");

        // Any value other than IDCard gets the passport input.
        if (PassportType == PassportType.IDCard)
        {
            BuildIdCardInput(builder);
        }
        else
        {
            BuildPassportInput(builder);
        }

        builder.CloseElement();

        // One keyboard is rendered for either mode, and it is given only the shared InputMediator,
        // not the input component itself.
        builder.OpenComponent<TextKeyboard>(98);
        builder.AddComponentParameter(99, "AutoShift", false);
        builder.AddComponentParameter(100, "InputMediator", InputMediator);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFooterButtons(RenderTreeBuilder footer)
    {
        footer.OpenComponent<BackButton>(3);
        footer.CloseComponent();

        footer.OpenComponent<HomeButton>(5);
        footer.CloseComponent();

        footer.OpenComponent<OfferButton>(7);
        footer.CloseComponent();

        footer.OpenComponent<NextButton>(9);
        // Disabled is read when the footer fragment renders. The completeness callbacks are
        // created with this page as receiver, so Blazor re-renders the page after each one and the
        // button picks up the new value.
        footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
        footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
        footer.CloseComponent();
    }

    private void BuildDocumentTypeSelector(RenderTreeBuilder infoBlock)
    {
        infoBlock.OpenElement(30, "div");

        infoBlock.OpenComponent<CustomRadioGroup<PassportType>>(32);
        infoBlock.AddComponentParameter(33, "CssClass", "select-doc-radio-container");
        infoBlock.AddComponentParameter(34, "Value", PassportType);
        // The callback is bound to this page, so setting PassportType triggers a re-render that
        // swaps between BuildIdCardInput and BuildPassportInput in the body.
        infoBlock.AddComponentParameter(35, "ValueChanged",
            EventCallback.Factory.Create<PassportType>(this, (PassportType value) => PassportType = value));
        // Each option uses its start and the next two numbers, and its nested label takes the
        // three after that. Starting at 37 and 44 keeps the two options from colliding.
        infoBlock.AddComponentParameter(36, "ChildContent", (RenderFragment)(options =>
        {
            AddDocumentTypeOption(options, 37, PassportType.Passport, 2976, "ПАСПОРТ");
            AddDocumentTypeOption(options, 44, PassportType.IDCard, 2977, "ID КАРТКА");
        }));
        infoBlock.CloseComponent();

        infoBlock.CloseElement();
    }

    private void BuildIdCardInput(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Translate>(60);
        builder.AddComponentParameter(61, "CssClass", "input-label");
        builder.AddComponentParameter(62, "Uid", 2978);
        builder.AddComponentParameter(63, "DefaultValue", "Введіть номер ID картки:");
        builder.CloseComponent();

        builder.OpenComponent<ExtTextBox>(65);
        builder.AddComponentParameter(66, "InputMediator", InputMediator);
        builder.AddComponentParameter(67, "HighlightHasError", true);
        builder.AddComponentParameter(68, "CssClass", "input-height");
        // ProcessMask accepts zero to nine digits, so a partial entry such as 1234 matches it.
        // CompleteMask and FullMask match only exactly nine digits, for example 123456789. Letters
        // or a tenth digit match none of the three.
        builder.AddComponentParameter(69, "CompleteMask", "^\\d{9}$");
        builder.AddComponentParameter(70, "DisplayPattern", "•••••••••");
        builder.AddComponentParameter(71, "FullMask", "^\\d{9}$");
        builder.AddComponentParameter(72, "MaxChars", (int?)9);
        builder.AddComponentParameter(73, "ProcessMask", "^\\d{0,9}$");
        builder.AddComponentParameter(74, "EnableHorizontalAutoscroll", true);
        builder.AddComponentParameter(75, "CapsLocked", true);
        builder.AddComponentParameter(76, "Name", "TbxIdCardEnter");
        builder.AddComponentParameter(77, "IsComplete", InputComplete);
        builder.AddComponentParameter(78, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => InputComplete = value));
        // When this textbox is rendered, the capture points Input at it, so after switching to
        // card mode Input refers to the ExtTextBox opened here.
        builder.AddComponentReferenceCapture(79, component => Input = (ExtTextBox)component);
        builder.CloseComponent();
    }

    private void BuildPassportInput(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SegmentedInput>(80);
        // Each list below holds one entry per segment in the same order, first the series and then
        // the number, matching the count of two.
        builder.AddComponentParameter(81, "SegmentCount", 2);
        builder.AddComponentParameter(82, "InputMediator", InputMediator);
        // The series needs exactly two Latin letters or Cyrillic letters in the а–я range, such as
        // АБ. The number needs exactly six digits, such as 123456. The process masks allow the
        // same characters at shorter lengths, so a half-typed series like А still matches.
        builder.AddComponentParameter(83, "CompleteMasks", new List<string> { "^[a-zA-Zа-яА-Я]{2}$", "^\\d{6}$" });
        builder.AddComponentParameter(84, "ProcessMasks", new List<string> { "^[a-zA-Zа-яА-Я]{0,2}$", "^\\d{0,6}$" });
        builder.AddComponentParameter(85, "DisplayPatterns", new List<string> { "••", "••••••" });
        builder.AddComponentParameter(86, "Labels", new List<(int, string)>
        {
            (2979, "Серія паспорту (2 літери):"),
            (2980, "Номер паспорта (6 цифр):")
        });
        builder.AddComponentParameter(87, "TextSeparator", " ");
        builder.AddComponentParameter(88, "AutoShift", true);
        builder.AddComponentParameter(89, "CssClass", "input-height blue-outer-border");
        builder.AddComponentParameter(90, "CssIputClass", "blue-outer-border");
        builder.AddComponentParameter(91, "CapsLocked", true);
        builder.AddComponentParameter(92, "UseManualSelect", true);
        builder.AddComponentParameter(93, "ToggleInputComplete", true);
        builder.AddComponentParameter(94, "IsComplete", InputComplete);
        builder.AddComponentParameter(95, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => InputComplete = value));
        // As with the card textbox, the capture points Input at the segmented input while passport
        // mode is shown.
        builder.AddComponentReferenceCapture(96, component => Input = (SegmentedInput)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a fragment in SectionContent so Blazor renders it wherever an outlet with the same
    /// section id is placed, rather than in the page body. It uses the caller's sequence and the
    /// next two numbers.
    /// </summary>
    private static void AddSection(RenderTreeBuilder builder, int sequence, object sectionId, RenderFragment content)
    {
        builder.OpenComponent<SectionContent>(sequence);
        builder.AddComponentParameter(sequence + 1, nameof(SectionContent.SectionId), sectionId);
        builder.AddAttribute(sequence + 2, nameof(SectionContent.ChildContent), content);
        builder.CloseComponent();
    }

    private static void AddDocumentTypeOption(RenderTreeBuilder builder, int sequence, PassportType value, int uid, string text)
    {
        builder.OpenComponent<DocumentTypeRadio<PassportType>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "ChildContent",
            (RenderFragment)(content => AddTranslate(content, sequence + 3, uid, text)));
        builder.CloseComponent();
    }

    private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        builder.CloseComponent();
    }
}

/// <summary>
/// Параметри сторінки <see cref="SharePassportPage"/>.
/// </summary>
public class SharePassportPageParams : PageParams
{
    /// <summary>
    /// Обраний тип документа (<see cref="PassportType.Passport"/> або
    /// <see cref="PassportType.IDCard"/>).
    /// </summary>
    public PassportType PassportType { get; set; }
}
