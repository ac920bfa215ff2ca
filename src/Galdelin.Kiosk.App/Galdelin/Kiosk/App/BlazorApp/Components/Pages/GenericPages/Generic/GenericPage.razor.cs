/*
 * Backs the kiosk page where a customer fills in a service's inputs. It subscribes to the injected
 * view model's change notices, initializes it, and re-renders whenever the view model or an input
 * changes. The markup places the footer buttons and the optional add-service button into layout
 * sections, then lists the inputs through a virtualized list. Keyboard, select-popup and
 * validation events go to the view model first, and fall back to the base page or the on-screen
 * keyboard only when the view model does not take them.
 */
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;
using Galdelin.Kiosk.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Garvifen.BusinessObjects.Payments;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic;

[Layout(typeof(ServicePageLayout))]
[Route("/Generic/GenericPage")]
public class GenericPage : BaseGenericPage
{
    #region Inject

    [Inject]
    protected ServiceGenericPageViewModel ServiceGenericPageViewModel { get; set; }

    [Inject]
    public IPaymentsReceiver PaymentsReceiver { get; set; }

    #endregion Inject

    #region Properties

    /// <summary>
    /// Next is disabled only when Inputs exists and at least one input is incomplete. With null
    /// Inputs, `null == true` is false, so the button is enabled. An empty list also enables it,
    /// because Any returns false. With three inputs where one is incomplete, the result is true and
    /// the button is disabled.
    /// </summary>
    protected override bool IsNextButtonDisabled => ServiceGenericPageViewModel.Inputs?.Any(_ => !_.IsComplete) == true;

    public override bool CloseWindowsAllAfterLoad => false;

    #endregion Properties

    #region Lifecycle

    protected override async Task OnInitializedAsync()
    {
        // Subscribing before Initialize lets any change notices the view model raises while it
        // initializes already reach OnSourceUpdated.
        Subscribe(ServiceGenericPageViewModel, OnSourceUpdated);

        // Set before Initialize so the view model already holds the page's ShowPreInfo value while
        // it initializes.
        ServiceGenericPageViewModel.ShowPreInfo = ShowPreInfo;

        await ServiceGenericPageViewModel.Initialize();
        await base.OnInitializedAsync();
    }

    #endregion Lifecycle

    /// <summary>
    /// Any property change on the view model re-renders the page, whichever property it was.
    /// </summary>
    private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
    {
        // This is what refreshes Next's Disabled value, since BuildFooterButtons reads
        // IsNextButtonDisabled only at render time.
        StateHasChangedOnUi();
    }

    #region Event handlers

    public override async Task<bool> InvokedValidationFinishedAsync(ValidationEventArgs args)
    {
        // The view model decides whether it started this request type. If it did, it receives the
        // result, with ValidateResult negated, and true is returned so the base handling is
        // skipped.
        if (ServiceGenericPageViewModel.IsInvoker(args.ValidationParameters.RequestType))
        {
            //we check the method of events previously called by the invoker and call the ServiceGenericPageViewModel method instead
            await ServiceGenericPageViewModel.InvokedValidationFinished(args.ValidationParameters.RequestType, !args.ValidateResult);
            return true;
        }
        else
        {
            return await base.InvokedValidationFinishedAsync(args);
        }
    }

    public override Task<bool> ValidationFinished(ValidationEventArgs args)
    {
        return base.ValidationFinished(args);   
    }

    /// <summary>
    /// Wraps the re-render in a Task so it can serve as the inputs' OnChanged callback.
    /// </summary>
    private async Task OnUpdated()
    {
        StateHasChangedOnUi();
    }

    private async Task StartKeyboardAsync(BaseInput input)
    {
        // The view model gets the first chance to handle the input. A true result means it dealt
        // with the input itself, so the keyboard must not open.
        bool closeFromPopupVm = await ServiceGenericPageViewModel.OverrideShowInputAsync(input);

        if (closeFromPopupVm)
        {
            return;
        }


        await UIManager.ShowKeyboard(input);
    }

    private async Task OnShowSelectPopupClickAsync(SelectInput selectInput)
    {
        await ServiceGenericPageViewModel.ShowSelectItemPage(selectInput);
    }

    #endregion Event handlers

    /// <summary>
    /// In the ZeroDataReceived state, the close-dialogs flag is cleared before the base load runs,
    /// so the base load sees the new value.
    /// </summary>
    protected override async Task OnLoadedAsync()
    {
        if (PaymentsReceiver.State == Garvifen.BusinessObjects.PR.PrState.ZeroDataReceived)
        {
            NeedCloseDialogPopupWindows = false;
        }
        await base.OnLoadedAsync();
    }

    #region Rendering

    /// <summary>
    /// Added as a valueless attribute to both divs so that style rules keyed on this attribute name
    /// match them.
    /// </summary>
    private const string ScopeAttribute = "b-gz96ftyzll";

    /// <summary>
    /// Sequence numbers run 0–44 across this method, BuildFooterButtons, BuildHeaderInfoBlock and
    /// the input template. Each number stays fixed to its call site so the renderer can diff
    /// correctly, so a new call needs a number not used elsewhere.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // SectionContent sends these fragments into the layout's footer and header sections
        // instead of this div.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFooterButtons);
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n\n\n");

        builder.OpenComponent<SectionContent>(14);
        builder.AddComponentParameter(15, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildHeaderInfoBlock);
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\n\n");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "service-page-content-wrapper stack-panel-vertical");
        builder.AddAttribute(27, ScopeAttribute);

        builder.OpenComponent<Translate>(28);
        builder.AddComponentParameter(29, "CssClass", "header-inputs");
        builder.AddComponentParameter(30, "Uid", 1975);
        builder.AddComponentParameter(31, "DefaultValue", "БУДЬ ЛАСКА ЗАПОВНІТЬ ПОЛЯ");
        builder.CloseComponent();
        builder.AddMarkupContent(32, "\n    ");

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "stack-panel-vertical items-block");
        builder.AddAttribute(35, ScopeAttribute);

        // When Inputs is null, the items block is rendered empty.
        if (ServiceGenericPageViewModel.Inputs != null)
        {
            // Every input gets an InputTemplateSelector wired to this page's keyboard,
            // select-popup and change handlers.
            RenderFragment<Inputs.BaseInput> inputTemplate = input => inputBuilder =>
            {
                inputBuilder.OpenComponent<InputTemplateSelector>(39);
                inputBuilder.AddComponentParameter(40, "Input", input);
                inputBuilder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
                inputBuilder.AddComponentParameter(42, "OnShowSelectPopupClick", EventCallback.Factory.Create<SelectInput>(this, OnShowSelectPopupClickAsync));
                inputBuilder.AddComponentParameter(43, "OnChanged", EventCallback.Factory.Create(this, OnUpdated));
                inputBuilder.AddComponentParameter(44, "ServiceGenericPageViewModel", ServiceGenericPageViewModel);
                // Keying on the input object ties each rendered component to its input when the
                // list changes, so component state does not move to a different input.
                inputBuilder.SetKey(input);
                inputBuilder.CloseComponent();
            };

            builder.OpenComponent<Virtualize<Inputs.BaseInput>>(36);
            // Virtualize's Items parameter takes an ICollection, which Inputs, a BindingList, is. Only
            // the items in view are rendered.
            builder.AddComponentParameter(37, "Items", ServiceGenericPageViewModel.Inputs);
            builder.AddAttribute(38, "ChildContent", inputTemplate);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(3);
        builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, ServiceGenericPageViewModel.OnBack));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n    ");

        builder.OpenComponent<HomeButton>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n    ");

        builder.OpenComponent<OfferButton>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n    ");

        builder.OpenComponent<NextButton>(10);
        builder.AddComponentParameter(11, "Disabled", IsNextButtonDisabled);
        builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, ServiceGenericPageViewModel.OnNext));
        builder.CloseComponent();
    }

    private void BuildHeaderInfoBlock(RenderTreeBuilder builder)
    {
        // Without a dynamic service list the header section gets no content, so the add-service
        // button never shows.
        if (!ServiceGenericPageViewModel.IsDynamicServiceList)
        {
            return;
        }

        builder.OpenComponent<MainButton>(17);
        builder.AddComponentParameter(18, "OnClickAction", EventCallback.Factory.Create(this, ServiceGenericPageViewModel.OnLoadAddGenericServiceClick));
        builder.AddComponentParameter(19, "CssClass", "btn-base btn-accent-1 btn-left-image add-service-btn");
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<Translate>(21);
            contentBuilder.AddComponentParameter(22, "Uid", 2981);
            contentBuilder.AddComponentParameter(23, "DefaultValue", "ДОДАТИ ЩЕ ПОСЛУГУ");
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion Rendering
}
