/*
 * Reads an input's settings from the service parameters: the complex parameter named after the
 * input holds one child per setting, named as the InputParamData member (ProcessMask, MaxChars,
 * Codes, ...). Without a service id the current payment's service is read; lists are written
 * comma-separated. Settings the service does not have stay empty.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Inputs.Factory.Data;
using Garvifen.BusinessObjects.CommunalProperties;
using Interfaces;

namespace Galdelin.Kiosk.Controls.Inputs.Factory;

public class InputFactory : IInputFactory
{
    private static readonly char[] ListSeparators = [',', ';', ' '];

    private readonly IServiceParametersProvider _serviceParameters;
    private readonly IClienveldeNixsContext _clienveldeNixsContext;

    public InputFactory(IServiceParametersProvider serviceParameters, IClienveldeNixsContext clienveldeNixsContext)
    {
        _serviceParameters = serviceParameters;
        _clienveldeNixsContext = clienveldeNixsContext;
    }

    public InputParamData GetInputConfig(string inputName, int? serviceId = null)
    {
        int id = serviceId ?? _clienveldeNixsContext.CurrentItem?.ServiceId ?? 0;
        string Text(string setting) => _serviceParameters.GetValue<string>(id, inputName, setting, null);

        return new InputParamData
        {
            ProcessMask = Text(nameof(InputParamData.ProcessMask)),
            CompleteMask = Text(nameof(InputParamData.CompleteMask)),
            FullMask = Text(nameof(InputParamData.FullMask)),
            DisplayPattern = Text(nameof(InputParamData.DisplayPattern)),
            Mask = Text(nameof(InputParamData.Mask)),
            MaxChars = _serviceParameters.GetValue<int?>(id, inputName, nameof(InputParamData.MaxChars), null),
            AutoShift = _serviceParameters.GetValue(id, inputName, nameof(InputParamData.AutoShift), false),
            IsNewWord = _serviceParameters.GetValue(id, inputName, nameof(InputParamData.IsNewWord), false),
            Culture = Text(nameof(InputParamData.Culture)),
            InputIcon = Enum.TryParse(Text(nameof(InputParamData.InputIcon)), out InputIcon icon) ? icon : InputIcon.None,
            Codes = List(Text(nameof(InputParamData.Codes))),
            CardBins = List(Text(nameof(InputParamData.CardBins))),
        };
    }

    private static List<string> List(string text)
        => text?.Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
}
