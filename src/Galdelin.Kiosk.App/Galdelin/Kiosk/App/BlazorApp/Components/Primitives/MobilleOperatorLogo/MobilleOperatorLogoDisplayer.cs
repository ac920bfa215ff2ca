/*
 * Renders an empty div whose CSS class names a mobile-operator logo. GetIcon picks that class: an
 * explicit Operator wins. Otherwise OperatorCode, or Phone when OperatorCode is null, is turned
 * into an operator code and looked up through OperatorCodesHelper.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.MobilleOperatorLogo;

public class MobilleOperatorLogoDisplayer : BaseComponent
{
    private string _lasticon = string.Empty;
    private string _lastValue = null;

    [Inject]
    public OperatorCodesHelper OperatorCodesHelper { get; set; }

    [Parameter]
    public OperatorIcon Operator { get; set; }

    [Parameter]
    public string Phone { get; set; }

    [Parameter]
    public string OperatorCode { get; set; }

    [Parameter]
    public bool UseBaseOperators { get; set; }

    public string GetIcon()
    {
        // A set Operator skips the lookup: its enum name is lowercased and given the -logo-image
        // suffix, so no phone is needed.
        if (Operator != OperatorIcon.None)
            return Operator.ToString().ToLowerInvariant() + "-logo-image";

        var number = OperatorCode ?? Phone;

        // A null or empty number clears the remembered icon and yields no logo class.
        if (string.IsNullOrEmpty(number))
        {
            return _lasticon = string.Empty;
        }
        else
        {
            if (_lastValue != number)
            {
                var code = global::Utilities.ExtensionHelpers.StringHelper.GetUaMobileOperatorCode(number);

                var operatorName = OperatorCodesHelper.GetOperatorByCode(code)?.ToLower();

                // A found name is lowercased, remembered in _lasticon and returned with the
                // -logo-image suffix.
                if (!string.IsNullOrEmpty(operatorName))
                    return _lasticon = operatorName + "-logo-image";
            }

            // Reached when the lookup finds no name. The remembered icon is returned only when
            // _lastValue equals the current number; otherwise there is no logo class.
            return _lastValue == number ? _lasticon : string.Empty;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", CssHelper.Combine("mobile-logo", GetIcon(), CssClass));
        __builder.AddAttribute(2, "b-fb3b8yz8ob");
        __builder.CloseElement();
    }
}
