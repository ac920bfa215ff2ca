/*
 * Shows one help-line row per mobile operator code, each with the operator logo, the formatted
 * code and a phone number. OnFirstRender reads operator codes and call-center phones from kiosk
 * properties, pairs them into PhoneNumberDisplay items and requests a re-render. BuildRenderTree
 * draws an empty container until ItemsSource is set. The TelCode properties are filled either from
 * the kiosk codes or from the OperatorCodes parameter, whichever runs last.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.MobilleOperatorLogo;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CallCenter
{
    public class CallCenterDisplayer : BaseComponent
    {
        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        [Parameter]
        public string OperatorCodes { get; set; }

        [ParameterAttribute]
        public string TelCodeOne { get; set; }

        [ParameterAttribute]
        public string TelCodeTwo { get; set; }

        [ParameterAttribute]
        public string TelCodeThree { get; set; }

        public IEnumerable<PhoneNumberDisplay> ItemsSource { get; set; }

        protected override void OnFirstRender()
        {
            base.OnFirstRender();
            // Both properties are split on CR, LF and '/', with empty pieces dropped. So "50/66"
            // and the same codes on separate lines give the same array.
            string[] operatorCodeStrings = KioskPropertyProvider.GetString(KioskPropertyKeys.OPERATOR_CODE, "")?.Split(new char[3]
            {
                '\r',
                '\n',
                '/'
            }, StringSplitOptions.RemoveEmptyEntries);
            string[] phonesStrings = KioskPropertyProvider.GetString(KioskPropertyKeys.CALLCENTER_PHONES, "")?.Split(new char[3]
            {
                '\r',
                '\n',
                '/'
            }, StringSplitOptions.RemoveEmptyEntries);
            // An empty phone list stops here and leaves ItemsSource null. An empty code list
            // passes and yields no rows.
            if (operatorCodeStrings == null || phonesStrings == null || phonesStrings.Length == 0)
            {
                return;
            }

            var list = new List<PhoneNumberDisplay>();
            for (int index = 0; index < operatorCodeStrings.Length; ++index)
            {
                // Phones pair with codes by position, and codes beyond the phone list reuse the
                // first phone. For example, with four codes and two phones, rows one and two get
                // phones one and two, and rows three and four both get phone one.
                string operatorString = index <= phonesStrings.Length - 1 ? phonesStrings[index] : phonesStrings[0];
                list.Add(new PhoneNumberDisplay
                {
                    OperatorCode = operatorCodeStrings[index],
                    PhoneNumber = operatorString
                });
            }

            ItemsSource = list;

            // The TelCode properties are set only when at least three codes exist, and any codes
            // beyond the third are ignored for them.
            if (operatorCodeStrings.Length >= 3)
            {
                TelCodeOne = operatorCodeStrings[0];
                TelCodeTwo = operatorCodeStrings[1];
                TelCodeThree = operatorCodeStrings[2];
            }

            // ItemsSource changes outside the parameter cycle, so a re-render is requested
            // explicitly.
            StateHasChanged();
        }

        protected override void OnParametersSet()
        {
            if (!string.IsNullOrEmpty(OperatorCodes))
            {
                var codes = OperatorCodes.Split(new char[3]
                    {
                        '\r',
                        '\n',
                        '/'
                    }, StringSplitOptions.RemoveEmptyEntries);
                // Unlike the kiosk-property path, the parameter is applied only when it splits
                // into exactly three codes. Otherwise the TelCode values stay as they were.
                if (codes.Length == 3)
                {
                    TelCodeOne = codes[0];
                    TelCodeTwo = codes[1];
                    TelCodeThree = codes[2];
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "call-center");
            builder.AddAttribute(2, "b-a9h43yjiod");
            if (ItemsSource != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "stack-panel-vertical phone-row-container");
                builder.AddAttribute(5, "b-a9h43yjiod");
                foreach (var phone in ItemsSource)
                {
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "stack-panel-horizontal phone-row");
                    builder.AddAttribute(8, "b-a9h43yjiod");

                    // The logo component gets the raw code, while the text shows the formatted
                    // form.
                    builder.OpenComponent<MobilleOperatorLogoDisplayer>(9);
                    builder.AddComponentParameter(10, "OperatorCode", phone.OperatorCode);
                    builder.CloseComponent();

                    builder.AddMarkupContent(11, " ");

                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "bold operator");
                    builder.AddAttribute(14, "b-a9h43yjiod");
                    builder.AddContent(15, phone.OperatorCodeFormated);
                    builder.CloseElement();

                    builder.AddMarkupContent(16, " ");

                    builder.OpenElement(17, "span");
                    builder.AddAttribute(18, "class", "phone");
                    builder.AddAttribute(19, "b-a9h43yjiod");
                    builder.AddContent(20, phone.PhoneNumber);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    public class PhoneNumberDisplay
    {
        public string PhoneNumber { get; set; }

        public string OperatorCode { get; set; }

        public string OperatorCodeFormated
        {
            get
            {
                if (!string.IsNullOrEmpty(OperatorCode))
                    return "(" + (OperatorCode.Length == 2 ? "0" + OperatorCode : OperatorCode) + ")";

                return null;
            }
        }

        public string OperatorCodeShortFormated
        {
            get
            {
                if (!string.IsNullOrEmpty(OperatorCode))
                    return "(" + (OperatorCode.Length == 3 ? OperatorCode.Substring(1, 2) : OperatorCode) + ")";

                return null;
            }
        }
    }
}
