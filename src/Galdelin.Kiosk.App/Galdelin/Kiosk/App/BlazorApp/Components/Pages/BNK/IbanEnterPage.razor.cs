/*
 * Renders the bank transfer form and drives its on-screen keyboard. BuildRenderTree lays out the
 * inputs and footer buttons and captures a reference to each input, and OnAfterRenderAsync gathers
 * those references into _inputs, whose order is the order the keyboard visits fields.
 * _indexesOfEmptyFields and _currentIndex hold the shared walk state: StartKeyboardAsync rebuilds
 * the list with the chosen field first, the keyboard's Next and Back callbacks move _currentIndex
 * through it, and the walk ends by closing the dialog and setting the list to null. When Next
 * leaves a completed phone field, a background lookup may fill the payer name before the walk
 * continues. The page's Next button checks the IBAN and, if the kiosk enables it, the recipient
 * code before requisite validation starts; the ValidationComplete override can instead reopen the
 * keyboard on the payer tax number field.
 */
using System.ComponentModel.DataAnnotations;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls.Inputs.Factory.Data;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Utilities.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;
using Garvifen.BusinessObjects.Payments;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Galdelin.Kiosk.Utilities.Validators;
using Utilities;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.BNK
{
    /// <summary>
    /// Page routed at /BNK/IbanEnterPage and shown inside ServicePageLayout, whose named sections
    /// it fills from BuildRenderTree.
    /// </summary>
    [Route("/BNK/IbanEnterPage")]
    [Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
    public class IbanEnterPage : PageBase
    {
        /// <summary>
        /// Component references set by the reference captures in BuildRenderTree, so they stay null
        /// until the first render. payerInnInputRef is only assigned while NeedPayerINN is true
        /// when rendering, because its component is rendered only then.
        /// </summary>
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone.PhoneInput phoneInputRef;
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox ibanInputRef;
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox destOkpoInputRef;
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox payerNameInputRef;
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox destNameInputRef;
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox tranDestInputRef;
        private Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox payerInnInputRef;

        /// <summary>
        /// Phone value sent in the last payer lookup. A later Next from a completed phone field
        /// skips the lookup when the number is unchanged and the payer name is already complete.
        /// </summary>
        private string lastPhone;

        /// <summary>
        /// Inputs in keyboard walk order: phone, IBAN, recipient code, payer name, recipient name,
        /// purpose, then payer tax number when required. This order differs from the on-screen
        /// numbering, where payer name is second and IBAN third.
        /// </summary>
        private List<BaseInput> _inputs = new List<BaseInput>();

        /// <summary>
        /// Position inside _indexesOfEmptyFields, not inside _inputs; -1 means no field's keyboard
        /// is current.
        /// </summary>
        private int _currentIndex = -1;

        /// <summary>
        /// Indexes into _inputs of the fields the keyboard walk visits; null means no walk is in
        /// progress, and the next SelectAndDisplayAKeyboardForAnEmptyInputField call rebuilds it.
        /// </summary>
        private List<int> _indexesOfEmptyFields { get; set; }

        [Inject]
        public IPaymentsApiClient PaymentsApiClient { get; set; }

        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        /// <summary>
        /// Read from the kiosk properties on every access; when true, OnNext also checks the
        /// recipient code with GovCodesValidator.
        /// </summary>
        public bool CheckInnInBnk => KioskPropertyProvider.GetBool(KioskPropertyKeys.CheckInnInBnk);

        /// <summary>
        /// Disabled unless the agreement is accepted and every collected input reports IsComplete;
        /// in that case it is disabled only when the payer tax number is required and its input is
        /// not complete. Example: agreed, six fields complete, NeedPayerINN false gives false, so
        /// the button is enabled.
        /// </summary>
        protected override bool IsNextButtonDisabled => IsAgreed && _inputs.All(x => x?.IsComplete == true) ? NeedPayerINN && payerInnInputRef?.IsComplete != true : true;

        /// <summary>
        /// Each config is fetched from InputFactory on first access and cached. If InputFactory is
        /// null, the ??= stores null and the next access asks again.
        /// </summary>
        private InputParamData _phoneParamData;
        protected InputParamData PhoneParamData => _phoneParamData ??= InputFactory?.GetInputConfig("Phone");

        private InputParamData _ibanParamData;
        protected InputParamData IbanParamData => _ibanParamData ??= InputFactory?.GetInputConfig("IBAN");

        private InputParamData _destOkpoParamData;
        protected InputParamData DestOkpoParamData => _destOkpoParamData ??= InputFactory?.GetInputConfig("DestOKPO");

        private InputParamData _payerNameParamData;
        protected InputParamData PayerNameParamData => _payerNameParamData ??= InputFactory?.GetInputConfig("PayerName");

        private InputParamData _destNameParamData;
        protected InputParamData DestNameParamData => _destNameParamData ??= InputFactory?.GetInputConfig("DestName");

        private InputParamData _tranDestParamData;
        protected InputParamData TranDestParamData => _tranDestParamData ??= InputFactory?.GetInputConfig("TranDest");

        private InputParamData _payerInnParamData;
        protected InputParamData PayerInnParamData => _payerInnParamData ??= InputFactory?.GetInputConfig("PayerInn");
        
        /// <summary>
        /// Set from the payment's payer_inn_enter_required variable; it decides whether the payer
        /// tax number field, its hints and its slot in _inputs exist.
        /// </summary>
        public bool NeedPayerINN { get; private set; }

        protected override Task OnInitializedAsync()
        {
            // Read before the first render so BuildRenderTree already knows whether to emit the
            // payer tax number field.
            NeedPayerINN = ClienveldeNix.HasNotNullVariable("payer_inn_enter_required");
            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Rebuilt after every render because component references are only available once the
            // render has captured them; a fresh list also drops any input removed from the markup.
            _inputs =
            [
                phoneInputRef,
                ibanInputRef,
                destOkpoInputRef,
                payerNameInputRef,
                destNameInputRef,
                tranDestInputRef
            ];
            // The payer tax number input joins the walk only when required, which keeps
            // IsNextButtonDisabled and the empty-field scan from looking at it otherwise.
            if (NeedPayerINN)
            {
                _inputs.Add(payerInnInputRef);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnLoadedAsync()
        {
            await base.OnLoadedAsync();
            // With _currentIndex still -1 this takes the plain path, builds the empty-field list
            // and opens the keyboard on the first incomplete field, so the customer starts typing
            // without tapping.
            await DisplayTheKeyboardForAnEmptyInputField();
        }

        /// <summary>
        /// Re-reads whether the payer tax number is required, since the payment variables may have
        /// changed after the first render.
        /// </summary>
        public override async Task<bool> ValidationComplete(ValidationEventArgs args)
        {
            NeedPayerINN = ClienveldeNix.HasNotNullVariable("payer_inn_enter_required");
            if (NeedPayerINN)
            {
                // When the required payer_inn value is still missing, the base completion step is
                // skipped and the customer is sent to that field instead.
                if (!ClienveldeNix.HasNotNullVariable("payer_inn"))
                {
                    // Renders first so that a payer tax number field made visible by the refreshed
                    // flag exists before its reference is used.
                    await InvokeOnUiAsync(StateHasChanged);
                    _inputs.Add(payerInnInputRef);
                    _indexesOfEmptyFields?.Add(_inputs.IndexOf(payerInnInputRef));
                    // StartKeyboardAsync rebuilds _indexesOfEmptyFields itself and puts this field
                    // first, so the walk continues from it.
                    await StartKeyboardAsync(payerInnInputRef);
                    // Returns true without running the base handling; the base step runs only on a
                    // later call once payer_inn has a value.
                    return true;
                }
            }

            return await base.ValidationComplete(args);
        }

        /// <summary>
        /// Handler for the footer Next button. Each local check shows an info message box and
        /// returns before requisite validation begins.
        /// </summary>
        private async Task OnNext()
        {
            // The IBAN text is checked by AccountsValidator before any recipient code check.
            if (!AccountsValidator.ValidateBankAccount(ibanInputRef.Text))
            {
                UIManager.ShowInfoMessageBox(2411, 7);
                return;
            }

            // The recipient code check runs only when the kiosk property enables it; otherwise any
            // text the input accepts as complete passes.
            if (CheckInnInBnk)
            {
                if (!GovCodesValidator.CheckIfInnInStrValid(destOkpoInputRef.Text))
                {
                    UIManager.ShowInfoMessageBox(2878, 7);
                    return;
                }
            }

            // Only reached after both local checks pass.
            await RequisitesValidator.BeginValidateAsync();
        }

        /// <summary>
        /// Opens the keyboard on the given input; used by every input's OnClick and by
        /// ValidationComplete. Incomplete fields are listed in _inputs order, leaving out the payer tax number
        /// unless it is required.
        /// </summary>
        private async Task StartKeyboardAsync(BaseInput input)
        {
            _indexesOfEmptyFields = _inputs.Where(x => x.IsComplete == false && ((x == payerInnInputRef && NeedPayerINN) || (x != payerInnInputRef))).Select(x => _inputs.IndexOf(x)).ToList();

            // Reset so that when no input is given the walk starts before the first entry.
            _currentIndex = -1;

            // The chosen field is moved to the front and made current, so Next goes on to the
            // other listed fields. Example: incomplete fields 1, 3 and 5 with field 3 tapped give
            // [3, 1, 5] and _currentIndex 0, so Next opens field 1 and then field 5.
            if (input != null)
            {
                // Removing before inserting keeps the index from appearing twice; if the tapped
                // field is already complete, Remove finds nothing and the field is still put
                // first.
                _indexesOfEmptyFields.Remove(_inputs.IndexOf(input));

                _indexesOfEmptyFields.Insert(0, _inputs.IndexOf(input));

                _currentIndex = 0;
            }

            // Back and Next on the keyboard call back into this page, so _indexesOfEmptyFields and
            // _currentIndex must stay consistent between calls.
            await UIManager.ShowKeyboard(input,
                logoImageUrl: "var(--iban-service-image)",
                onBack: EventCallback.Factory.Create(this, DisplayThePreviousKeyboard),
                onNext: EventCallback.Factory.Create(this, DisplayTheKeyboardForAnEmptyInputField));
        }

        /// <summary>
        /// Opens the keyboard on a field during the walk, keeping _indexesOfEmptyFields and
        /// _currentIndex as they are.
        /// </summary>
        private async Task ShowWalkKeyboardAsync(BaseInput input)
        {
            await UIManager.ShowKeyboard(input,
                logoImageUrl: "var(--iban-service-image)",
                onBack: EventCallback.Factory.Create(this, DisplayThePreviousKeyboard),
                onNext: EventCallback.Factory.Create(this, DisplayTheKeyboardForAnEmptyInputField));
        }

        /// <summary>
        /// Callback from every input when its completeness changes; rendering again recomputes
        /// IsNextButtonDisabled for the footer Next button.
        /// </summary>
        private async Task IsCompleteChangedAsync(bool args)
        {
            StateHasChanged();
        }

        /// <summary>
        /// Keyboard Next callback and first step after loading. It handles the completed phone
        /// field specially and otherwise just moves to the next listed field.
        /// </summary>
        private async Task DisplayTheKeyboardForAnEmptyInputField()
        {
            // True only while a walk is at a listed field and that field is the phone input with a
            // complete number.
            if (_currentIndex > -1 && _inputs[_indexesOfEmptyFields[_currentIndex]] == phoneInputRef && phoneInputRef.IsComplete)
            {
                // A lookup runs when the payer name is still empty or the number differs from the
                // one last looked up. Example: on the first pass lastPhone is null, so any number
                // triggers it.
                if (!payerNameInputRef.IsComplete || lastPhone != ClienveldeNix.GetValueFor<string>("tel_number"))
                {
                    // Shown while the lookup runs, before the keyboard moves on.
                    UIManager.ShowValidationWindow();

                    // Recorded before the lookup starts, so a failed lookup for the same number is
                    // not repeated while the payer name is already complete.
                    lastPhone = ClienveldeNix.GetValueFor<string>("tel_number");

                    // The tel_number value is passed through ValueFormatter.Trim before it is sent
                    // to the lookup.
                    var phoneText = ValueFormatter.Trim("tel_number", ClienveldeNix.GetValueFor<string>("tel_number"));

                    // The task is discarded, so the keyboard callback returns at once; the walk
                    // resumes from inside the task when the lookup ends, whether it succeeded or
                    // failed.
                    _ = Task.Run(async () =>
                    {
                        PayerInfo? payerInfo = null;
                        try
                        {
                            // Tied to the current payment by its PaymentId.
                            var payerInfoModel = await PaymentsApiClient.GetPayerInfoByPhoneNumberAsync(ClienveldeNix.PaymentId, phoneText);
                            payerInfo = payerInfoModel;
                        }
                        catch (Exception exception)
                        {
                            // A failed lookup is only logged; payerInfo stays null, so the name is
                            // left as is and the walk still advances.
                            Logger.Error(exception, "Не вдалося завантажити інформація про платника.");
                        }

                        var isSet = false;

                        // A result without a name is treated like a failed lookup.
                        if (payerInfo is not null && !string.IsNullOrEmpty(payerInfo.Fio))
                        {
                            // Written to the payment first, then shown in the payer name input.
                            ClienveldeNix.UpdateUserInput("payer_name", payerInfo.Fio);
                            
                            // Component calls are marshalled onto the renderer's dispatcher
                            // because this code runs on a thread-pool thread.
                            await InvokeAsync(async () =>
                            {
                                await payerNameInputRef.SetContent(payerInfo.Fio);
                            });
                            
                            await InvokeOnUiAsync(StateHasChanged);
                            
                            // Tells the next step to drop fields that became complete, so the
                            // filled-in payer name is skipped.
                            isSet = true;
                        }

                        // Always called, so the keyboard moves on whether or not a name was found.
                        await SelectAndDisplayAKeyboardForAnEmptyInputField(isSet);
                    });
                }
                else
                {
                    await SelectAndDisplayAKeyboardForAnEmptyInputField();
                }
            }
            else
            {
                await SelectAndDisplayAKeyboardForAnEmptyInputField();
            }
        }

        /// <summary>
        /// Moves the walk to the next listed field, or ends the walk when the list is used up.
        /// </summary>
        private async Task SelectAndDisplayAKeyboardForAnEmptyInputField(bool needUpdateEmptyFields = false)
        {
            // Built on the first call, or after a finished walk set the list to null, from every
            // incomplete input in _inputs order.
            if (_indexesOfEmptyFields == null)
            {
                _indexesOfEmptyFields = _inputs.Where(x => x.IsComplete == false).Select(x => _inputs.IndexOf(x)).ToList();

                // IndexOf returns -1 when the payer tax number input is not in _inputs, and
                // Remove(-1) then leaves the list unchanged.
                if (!NeedPayerINN)
                {
                    _indexesOfEmptyFields?.Remove(_inputs.IndexOf(payerInnInputRef));
                }
            }

            // Set only after a payer lookup filled the name, since that can complete a field the
            // list still holds.
            if (needUpdateEmptyFields)
            {
                if (_currentIndex < _indexesOfEmptyFields.Count - 1)
                {
                    // Only entries after the current position are pruned, so entries already
                    // visited keep their positions. Example: [0, 3, 5] at position 0 with field 3
                    // now complete becomes [0, 5], and the increment below opens field 5.
                    _indexesOfEmptyFields?
                        .Skip(_currentIndex + 1)
                        .Where(x => _inputs[x].IsComplete)
                        .ToList()
                        .ForEach(x => _indexesOfEmptyFields.Remove(x));
                }
            }


            // Advances from -1 to the first entry on a fresh walk, or past the field that was
            // current.
            _currentIndex++;

            // Bounds check; running past the last entry ends the walk instead of indexing out of
            // range.
            if (_indexesOfEmptyFields != null && _currentIndex >= 0 && _currentIndex <= _indexesOfEmptyFields.Count - 1)
            {
                await ShowWalkKeyboardAsync(_inputs[_indexesOfEmptyFields[_currentIndex]]);
            }
            else
            {
                // Closes the keyboard or validation dialog that the walk had open.
                UIManager.CloseDialogWindow();
                // Cleared so the next walk rebuilds the list from the current completeness of the
                // inputs.
                _indexesOfEmptyFields = null;
            }
        }

        /// <summary>
        /// Keyboard Back callback; it steps one place back in the list and opens that field. Out of
        /// range it does nothing and leaves _currentIndex lowered.
        /// </summary>
        private async Task DisplayThePreviousKeyboard()
        {
            _currentIndex--;

            if (_indexesOfEmptyFields != null && _currentIndex >= 0 && _currentIndex <= _indexesOfEmptyFields.Count - 1)
            {
                await ShowWalkKeyboardAsync(_inputs[_indexesOfEmptyFields[_currentIndex]]);
            }
        }

        /// <summary>
        /// Builds the page by hand: fixed sequence numbers let the renderer match elements between
        /// renders, including inside the conditional blocks, which use numbers of their own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Footer buttons go into the layout's footer section rather than the page body.
            builder.OpenComponent<SectionContent>(0);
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
                // Recomputed on each render, which IsCompleteChanged and the agreement callback
                // both trigger.
                footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
                // Runs the local IBAN and recipient code checks before requisite validation.
                footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\n\n");

            // Header logo, title, subtitle and info hint are placed in the layout's header
            // sections; each text uses Translate with a numeric id and a default value.
            builder.OpenComponent<SectionContent>(13);
            builder.AddComponentParameter(14, "SectionId", ServiceHeader.HeaderServiceLogoSection);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(logo =>
            {
                logo.AddMarkupContent(16, "<div class=\"header-logo-image iban-service-image\" b-zw9rw3r2n5></div>");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n\n");

            builder.OpenComponent<SectionContent>(18);
            builder.AddComponentParameter(19, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(21);
                header.AddComponentParameter(22, "Uid", 2316);
                header.AddComponentParameter(23, "DefaultValue", "ЗАПОВНІТЬ РЕКВІЗИТИ");
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\n\n");

            builder.OpenComponent<SectionContent>(25);
            builder.AddComponentParameter(26, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(subHeader =>
            {
                subHeader.OpenComponent<Translate>(28);
                subHeader.AddComponentParameter(29, "Uid", 2314);
                subHeader.AddComponentParameter(30, "DefaultValue", "Платіжне доручення");
                subHeader.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(31, "\n\n");

            builder.OpenComponent<SectionContent>(32);
            builder.AddComponentParameter(33, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(info =>
            {
                info.OpenElement(35, "div");
                info.AddAttribute(36, "class", "stack-panel-vertical header-info-block");
                info.AddAttribute(37, "b-zw9rw3r2n5");
                info.OpenComponent<Translate>(38);
                info.AddComponentParameter(39, "Uid", 2407);
                info.AddComponentParameter(40, "CssClass", "segoe-print header");
                info.AddComponentParameter(41, "DefaultValue", "Натисніть, щоб відредагувати чи перевірити");
                info.CloseComponent();
                info.AddMarkupContent(42, "\n        <div class=\"arrow-down-green-bnk-img\" b-zw9rw3r2n5></div>");
                info.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(43, "\n\n");

            // Body: a wrapper holding two columns, with phone, IBAN and recipient code in the
            // first and payer name, recipient name, purpose and the optional payer tax number in
            // the second.
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(46, "b-zw9rw3r2n5");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "stack-panel-vertical column-block");
            builder.AddAttribute(49, "b-zw9rw3r2n5");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(52, "b-zw9rw3r2n5");
            builder.OpenComponent<Translate>(53);
            builder.AddComponentParameter(54, "Uid", 1419);
            builder.AddComponentParameter(55, "DefaultValue", "1. Номер телефону:");
            builder.CloseComponent();
            builder.AddMarkupContent(56, "\n            ");
            // Every input follows one pattern: BindToProperty names the payment variable it fills,
            // IsCompleteChanged triggers a new render, OnClick opens the keyboard on that input,
            // and a reference capture sets its field.
            builder.OpenComponent<PhoneInputComplete>(57);
            // Passes null when no phone config was found, otherwise the value
            // ValueOrDefault.GetValueOrDefault derives from the configured mask and the literal
            // pattern.
            builder.AddComponentParameter(58, "DisplayPattern", PhoneParamData == null ? null : ValueOrDefault.GetValueOrDefault(PhoneParamData.Mask, "+38 (000) 000 00 00"));
            builder.AddComponentParameter(59, "Codes", PhoneParamData.Codes);
            builder.AddComponentParameter(60, "Name", "Phone");
            // DisplayTheKeyboardForAnEmptyInputField reads this tel_number value to decide on the
            // payer lookup and to send it.
            builder.AddComponentParameter(61, "BindToProperty", "tel_number");
            builder.AddComponentParameter(62, "LabelText", Translate(2333, "Text", "Номер телефону:"));
            builder.AddComponentParameter(63, "CssClass", "input-width");
            builder.AddComponentParameter(64, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
            builder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            // The component is a PhoneInputComplete, stored in the PhoneInput-typed field.
            builder.AddComponentReferenceCapture(66, value => phoneInputRef = (PhoneInputComplete)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(67, "\n\n        ");

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(70, "b-zw9rw3r2n5");
            builder.OpenComponent<Translate>(71);
            builder.AddComponentParameter(72, "Uid", 1995);
            builder.AddComponentParameter(73, "DefaultValue", "3. Номер рахунку IBAN");
            builder.CloseComponent();
            builder.AddMarkupContent(74, "\n            ");
            // The IBAN input takes its masks, display pattern and length limit from the cached
            // IBAN config and uses the alphanumeric keyboard.
            builder.OpenComponent<ExtTextBoxComplete>(75);
            builder.AddComponentParameter(76, "Tag", TranslateTag(1995, "IBAN"));
            builder.AddComponentParameter(77, "LabelText", Translate(2335, "Text", "Введіть номер рахунку IBAN:"));
            builder.AddComponentParameter(78, "BindToProperty", "iban");
            builder.AddComponentParameter(79, "AutoShift", true);
            builder.AddComponentParameter(80, "FullMask", IbanParamData.FullMask);
            builder.AddComponentParameter(81, "CompleteMask", IbanParamData.CompleteMask);
            builder.AddComponentParameter(82, "ProcessMask", IbanParamData.ProcessMask);
            builder.AddComponentParameter(83, "DisplayPattern", IbanParamData.DisplayPattern);
            builder.AddComponentParameter(84, "MaxChars", IbanParamData.MaxChars);
            builder.AddComponentParameter(85, "KeyboardType", KeyboardType.Alphanumeric);
            builder.AddComponentParameter(86, "Name", "IBAN");
            builder.AddComponentParameter(87, "ContainerClass", "iban-input");
            builder.AddComponentParameter(88, "EnableHorizontalAutoscroll", false);
            builder.AddComponentParameter(89, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
            builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            builder.AddComponentReferenceCapture(91, value => ibanInputRef = (ExtTextBoxComplete)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n\n        ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(95, "b-zw9rw3r2n5");
            builder.OpenComponent<Translate>(96);
            builder.AddComponentParameter(97, "Uid", 1004);
            builder.AddComponentParameter(98, "DefaultValue", "ЄДРПОУ (ІНН):");
            builder.CloseComponent();
            builder.AddMarkupContent(99, "\n            ");
            // The recipient code input uses the numeric keyboard; its text is what OnNext passes
            // to GovCodesValidator when the kiosk property is on.
            builder.OpenComponent<ExtTextBoxComplete>(100);
            builder.AddComponentParameter(101, "Tag", TranslateTag(1004, null));
            builder.AddComponentParameter(102, "LabelText", Translate(2337, "Text", null));
            builder.AddComponentParameter(103, "CueText", Translate(2319, "Text", "•• •• •• •• •• ••"));
            builder.AddComponentParameter(104, "BindToProperty", "dest_okpo");
            builder.AddComponentParameter(105, "AutoShift", true);
            builder.AddComponentParameter(106, "FullMask", DestOkpoParamData.FullMask);
            builder.AddComponentParameter(107, "CompleteMask", DestOkpoParamData.CompleteMask);
            builder.AddComponentParameter(108, "ProcessMask", DestOkpoParamData.ProcessMask);
            builder.AddComponentParameter(109, "DisplayPattern", DestOkpoParamData.DisplayPattern);
            builder.AddComponentParameter(110, "MaxChars", DestOkpoParamData.MaxChars);
            builder.AddComponentParameter(111, "KeyboardType", KeyboardType.Numeric);
            builder.AddComponentParameter(112, "Name", "DestOKPO");
            builder.AddComponentParameter(113, "CssClass", "");
            builder.AddComponentParameter(114, "EnableHorizontalAutoscroll", false);
            builder.AddComponentParameter(115, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
            builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            builder.AddComponentReferenceCapture(117, value => destOkpoInputRef = (ExtTextBoxComplete)value);
            builder.CloseComponent();
            builder.CloseElement();

            // When the payer tax number field is shown, the edit hint sits at the bottom of the
            // first column; otherwise the same hint goes below both columns.
            if (NeedPayerINN)
            {
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "stack-panel-horizontal footer footer-small-info");
                builder.AddAttribute(120, "b-zw9rw3r2n5");
                builder.OpenComponent<Translate>(121);
                builder.AddComponentParameter(122, "Uid", 2407);
                builder.AddComponentParameter(123, "CssClass", "segoe-print footer footer-small");
                builder.AddComponentParameter(124, "DefaultValue", "Натисніть, щоб відредагувати чи перевірити");
                builder.CloseComponent();
                builder.AddMarkupContent(125, "\n                <div class=\"arrow-up-green-bnk-img\" b-zw9rw3r2n5></div>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(126, "\n\n    ");

            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "stack-panel-vertical column-block");
            builder.AddAttribute(129, "b-zw9rw3r2n5");

            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(132, "b-zw9rw3r2n5");
            builder.OpenComponent<Translate>(133);
            builder.AddComponentParameter(134, "Uid", 1002);
            builder.AddComponentParameter(135, "DefaultValue", "2. ПІБ Платника");
            builder.CloseComponent();
            builder.AddMarkupContent(136, "\n            ");
            // The payer lookup fills this payer_name input, and
            // DisplayTheKeyboardForAnEmptyInputField checks its IsComplete.
            builder.OpenComponent<ExtTextBoxComplete>(137);
            builder.AddComponentParameter(138, "Tag", TranslateTag(1002, null));
            builder.AddComponentParameter(139, "LabelText", Translate(2334, "Text", "Введіть ПІБ платника:"));
            builder.AddComponentParameter(140, "CueText", Translate(2317, "Text", "ПІБ"));
            builder.AddComponentParameter(141, "BindToProperty", "payer_name");
            builder.AddComponentParameter(142, "AutoShift", true);
            builder.AddComponentParameter(143, "FullMask", PayerNameParamData.FullMask);
            builder.AddComponentParameter(144, "CompleteMask", PayerNameParamData.CompleteMask);
            builder.AddComponentParameter(145, "ProcessMask", PayerNameParamData.ProcessMask);
            builder.AddComponentParameter(146, "DisplayPattern", PayerNameParamData.DisplayPattern);
            builder.AddComponentParameter(147, "MaxChars", PayerNameParamData.MaxChars);
            builder.AddComponentParameter(148, "KeyboardType", KeyboardType.Alphanumeric);
            builder.AddComponentParameter(149, "Name", "PayerName");
            builder.AddComponentParameter(150, "CssClass", "");
            builder.AddComponentParameter(151, "EnableHorizontalAutoscroll", false);
            builder.AddComponentParameter(152, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
            builder.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            builder.AddComponentReferenceCapture(154, value => payerNameInputRef = (ExtTextBoxComplete)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(155, "\n\n        ");

            builder.OpenElement(156, "div");
            builder.AddAttribute(157, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(158, "b-zw9rw3r2n5");
            builder.OpenComponent<Translate>(159);
            builder.AddComponentParameter(160, "Uid", 1003);
            builder.AddComponentParameter(161, "DefaultValue", "4. Назва отримувача:");
            builder.CloseComponent();
            builder.AddMarkupContent(162, "\n            ");
            builder.OpenComponent<ExtTextBoxComplete>(163);
            builder.AddComponentParameter(164, "Tag", TranslateTag(1003, null));
            builder.AddComponentParameter(165, "LabelText", Translate(2336, "Text", "Введіть ПІБ отримувача:"));
            builder.AddComponentParameter(166, "CueText", Translate(2318, "Text", "ПІБ або назва отримувача"));
            builder.AddComponentParameter(167, "BindToProperty", "dest_name");
            builder.AddComponentParameter(168, "AutoShift", true);
            builder.AddComponentParameter(169, "FullMask", DestNameParamData.FullMask);
            builder.AddComponentParameter(170, "CompleteMask", DestNameParamData.CompleteMask);
            builder.AddComponentParameter(171, "ProcessMask", DestNameParamData.ProcessMask);
            builder.AddComponentParameter(172, "DisplayPattern", DestNameParamData.DisplayPattern);
            builder.AddComponentParameter(173, "MaxChars", DestNameParamData.MaxChars);
            builder.AddComponentParameter(174, "KeyboardType", KeyboardType.Alphanumeric);
            builder.AddComponentParameter(175, "Name", "DestName");
            builder.AddComponentParameter(176, "CssClass", "");
            builder.AddComponentParameter(177, "EnableHorizontalAutoscroll", false);
            builder.AddComponentParameter(178, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
            builder.AddComponentParameter(179, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            builder.AddComponentReferenceCapture(180, value => destNameInputRef = (ExtTextBoxComplete)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(181, "\n\n        ");

            builder.OpenElement(182, "div");
            builder.AddAttribute(183, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(184, "b-zw9rw3r2n5");
            builder.OpenComponent<Translate>(185);
            builder.AddComponentParameter(186, "Uid", 1007);
            builder.AddComponentParameter(187, "DefaultValue", "Призначення");
            builder.CloseComponent();
            builder.AddMarkupContent(188, "\n            ");
            builder.OpenComponent<ExtTextBoxComplete>(189);
            builder.AddComponentParameter(190, "Tag", TranslateTag(1007, null));
            builder.AddComponentParameter(191, "LabelText", Translate(2338, "Text", null));
            builder.AddComponentParameter(192, "CueText", Translate(2320, "Text", "Оплата послуг..."));
            builder.AddComponentParameter(193, "BindToProperty", "tran_dest");
            // AutoShift is off for the purpose field, unlike the name, IBAN and recipient code
            // fields.
            builder.AddComponentParameter(194, "AutoShift", false);
            builder.AddComponentParameter(195, "FullMask", TranDestParamData.FullMask);
            builder.AddComponentParameter(196, "CompleteMask", TranDestParamData.CompleteMask);
            builder.AddComponentParameter(197, "ProcessMask", TranDestParamData.ProcessMask);
            builder.AddComponentParameter(198, "DisplayPattern", TranDestParamData.DisplayPattern);
            builder.AddComponentParameter(199, "MaxChars", TranDestParamData.MaxChars);
            builder.AddComponentParameter(200, "KeyboardType", KeyboardType.Alphanumeric);
            builder.AddComponentParameter(201, "Name", "TranDest");
            builder.AddComponentParameter(202, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            builder.AddComponentParameter(203, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
            builder.AddComponentParameter(204, "EnableHorizontalAutoscroll", false);
            builder.AddComponentParameter(205, "CssClass", "");
            builder.AddComponentReferenceCapture(206, value => tranDestInputRef = (ExtTextBoxComplete)value);
            builder.CloseComponent();
            builder.CloseElement();

            // Rendered only when required, so payerInnInputRef stays unset otherwise; NeedPayerINN
            // must be true during a render before ValidationComplete or the walk can use this
            // input.
            if (NeedPayerINN)
            {
                builder.OpenElement(207, "div");
                builder.AddAttribute(208, "class", "stack-panel-vertical input-block");
                builder.AddAttribute(209, "b-zw9rw3r2n5");
                builder.OpenComponent<Translate>(210);
                builder.AddComponentParameter(211, "Uid", 2805);
                builder.AddComponentParameter(212, "DefaultValue", "ЄДРПОУ (ІПН) платника");
                builder.CloseComponent();
                builder.AddMarkupContent(213, "\n                ");
                builder.OpenComponent<ExtTextBoxComplete>(214);
                builder.AddComponentParameter(215, "Tag", TranslateTag(2804, null));
                builder.AddComponentParameter(216, "LabelText", Translate(2806, "Text", "Введіть ЄДРПОУ (ІПН) платника:"));
                builder.AddComponentParameter(217, "CueText", Translate(2319, "Text", "•• •• •• •• •• ••"));
                // ValidationComplete checks the payment for this payer_inn value.
                builder.AddComponentParameter(218, "BindToProperty", "payer_inn");
                builder.AddComponentParameter(219, "AutoShift", false);
                builder.AddComponentParameter(220, "FullMask", PayerInnParamData.FullMask);
                builder.AddComponentParameter(221, "CompleteMask", PayerInnParamData.CompleteMask);
                builder.AddComponentParameter(222, "ProcessMask", PayerInnParamData.ProcessMask);
                builder.AddComponentParameter(223, "DisplayPattern", PayerInnParamData.DisplayPattern);
                builder.AddComponentParameter(224, "MaxChars", PayerInnParamData.MaxChars);
                builder.AddComponentParameter(225, "KeyboardType", KeyboardType.Numeric);
                builder.AddComponentParameter(226, "Name", "PayerInn");
                builder.AddComponentParameter(227, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
                builder.AddComponentParameter(228, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
                builder.AddComponentParameter(229, "EnableHorizontalAutoscroll", false);
                builder.AddComponentParameter(230, "CssClass", "");
                builder.AddComponentReferenceCapture(231, value => payerInnInputRef = (ExtTextBoxComplete)value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            if (!NeedPayerINN)
            {
                builder.OpenElement(232, "div");
                builder.AddAttribute(233, "class", "stack-panel-horizontal footer");
                builder.AddAttribute(234, "b-zw9rw3r2n5");
                builder.OpenComponent<Translate>(235);
                builder.AddComponentParameter(236, "Uid", 2407);
                builder.AddComponentParameter(237, "CssClass", "segoe-print");
                builder.AddComponentParameter(238, "DefaultValue", "Натисніть, щоб відредагувати чи перевірити");
                builder.CloseComponent();
                builder.AddMarkupContent(239, "\n        <div class=\"arrow-up-green-bnk-img\" b-zw9rw3r2n5></div>");
                builder.CloseElement();
            }

            // Agreement panel; accepting it sets IsAgreed, and the callback's new render updates
            // the Next button's disabled state.
            builder.OpenComponent<AgreementSmall>(240);
            builder.AddComponentParameter(241, "CssClass", "big-panel");
            builder.AddComponentParameter(242, "IsAgreed", IsAgreed);
            builder.AddComponentParameter(243, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value => IsAgreed = value));
            builder.CloseComponent();
        }
    }
}
