/*
 * Takes one field from a generic service form and renders the input widget that matches the
 * field's runtime type, with the parent's callbacks passed down to it. The type checks are one
 * if/else chain and the first match wins. Read-only info rows, QR inputs, selection lists and the
 * counter and order editors each receive a different callback, or none. The component also listens
 * for property changes on its field and re-renders when the field's ShowInput flag changes.
 */
using Interfaces.Languages;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel;
using RegexBaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components
{
    public class InputTemplateSelector : BaseComponent
    {
        [Inject]
        public ILanguageContext LanguageContext { get; set; }
        [Parameter]
        public BaseInput Input { get; set; }
        /// <summary>
        /// In this class the view model serves only as a precondition: while it is null, the whole
        /// block stays unrendered.
        /// </summary>
        [Parameter]
        public ServiceGenericPageViewModel ServiceGenericPageViewModel { get; set; }
        /// <summary>
        /// This is handed to every editable widget except select, counters and orders, so a click
        /// inside a child widget reaches this component's parent.
        /// </summary>
        [Parameter]
        public EventCallback<RegexBaseInput> OnClick { get; set; }
        /// <summary>
        /// Only the SelectInput branch receives this callback. It is how a selection field asks the
        /// page to open its popup.
        /// </summary>
        [Parameter]
        public EventCallback<SelectInput> OnShowSelectPopupClick { get; set; }

        /// <summary>
        /// The subscription is made once, for the Input that is set at initialization. When Input
        /// is null at that moment, no subscription exists, and the component will not react to that
        /// field's ShowInput changes.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (Input != null)
            {
                Subscribe(Input, OnSourceUpdated);
            }
        }

        /// <summary>
        /// Only ShowInput triggers a re-render here. Every other property change is ignored,
        /// because each child widget is left to handle its own value updates.
        /// </summary>
        private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Input.ShowInput):
                    StateHasChangedOnUi();
                    break;
            }
        }

        protected string TryTranslate(string uid)
        {
		    return LanguageContext.Translate(uid, uid);
        }

        /// <summary>
        /// The output needs both parameters. If either one is null, the result is an empty render
        /// rather than an empty wrapper.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Input != null && ServiceGenericPageViewModel != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "input-block");
                __builder.AddAttribute(2, "b-0jwg15oa5o");
                // The branches are tested in the order written. A field whose type matches none of
                // them still produces an empty "input-block" div, because the div is opened before
                // the checks and closed after them.
                if (Input is SimpleInput simpleInput)
                {
                    __builder.OpenComponent<SimpleInputComponent>(3);
                    __builder.AddComponentParameter(4, "Input", simpleInput);
                    __builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is InfoData infoData)
                {
                    __builder.OpenComponent<InfoDataComponent>(6);
                    __builder.AddComponentParameter(7, "Input", infoData);
                    __builder.CloseComponent();
                }
                else if (Input is AddressInput addressInput)
                {
                    __builder.OpenComponent<AddressInputComponent>(8);
                    __builder.AddComponentParameter(9, "Input", addressInput);
                    __builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is CardReaderInput cardReaderInput)
                {
                    __builder.OpenComponent<CardReaderInputComponent>(11);
                    __builder.AddComponentParameter(12, "Input", cardReaderInput);
                    __builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is DateInput dateInput)
                {
                    __builder.OpenComponent<DateInputComponent>(14);
                    __builder.AddComponentParameter(15, "Input", dateInput);
                    __builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is BirthDateInput birthDateInput)
                {
                    __builder.OpenComponent<BirthDateInputComponent>(17);
                    __builder.AddComponentParameter(18, "Input", birthDateInput);
                    __builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is NumberInput numberInput)
                {
                    __builder.OpenComponent<NumberInputComponent>(20);
                    __builder.AddComponentParameter(21, "Input", numberInput);
                    __builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is LogicalInput logicalInput)
                {
                    __builder.OpenComponent<LogicalInputComponent>(23);
                    __builder.AddComponentParameter(24, "Input", logicalInput);
                    __builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is QrInput qrInput)
                {
                    __builder.OpenComponent<QrInputComponent>(26);
                    __builder.AddComponentParameter(27, "Input", qrInput);
                    __builder.CloseComponent();
                }
                else if (Input is PeriodInput periodInput)
                {
                    __builder.OpenComponent<PeriodInputComponent>(28);
                    __builder.AddComponentParameter(29, "Input", periodInput);
                    __builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is LookupListInput lookupListInput)
                {
                    __builder.OpenComponent<LookupListInputComponent>(31);
                    __builder.AddComponentParameter(32, "Input", lookupListInput);
                    __builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create(this, OnClick));
                    __builder.CloseComponent();
                }
                else if (Input is SelectInput selectInput)
                {
                    __builder.OpenComponent<SelectInputComponent>(34);
                    __builder.AddComponentParameter(35, "Input", selectInput);
                    __builder.AddComponentParameter(36, "OnShowSelectPopupClick", EventCallback.Factory.Create(this, OnShowSelectPopupClick));
                    __builder.CloseComponent();
                }
                else if (Input is CountersInput countersInput)
                {
                    __builder.OpenComponent<Counters.CountersInputComponent>(37);
                    __builder.AddComponentParameter(38, "Input", countersInput);
                    __builder.AddComponentParameter(39, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
                    __builder.CloseComponent();
                }
                else if (Input is OrdersInput ordersInput)
                {
                    __builder.OpenComponent<Orders.OrdersInputComponent>(40);
                    __builder.AddComponentParameter(41, "Input", ordersInput);
                    __builder.AddComponentParameter(42, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
                    __builder.CloseComponent();
                }
                // This closes the "input-block" div whichever branch matched.
                __builder.CloseElement();
            }
        }
    }
}
