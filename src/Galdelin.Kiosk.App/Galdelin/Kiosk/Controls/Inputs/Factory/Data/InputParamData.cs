/*
 * How one input of a service page is typed and checked: its masks (process: while typing,
 * complete: when done, full), display pattern and mask, length, keyboard settings, icon, and the
 * lists some inputs check against (operator codes of a phone, card BINs of a card number).
 */
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.Controls.Inputs.Factory.Data;

public class InputParamData
{
    public string ProcessMask { get; set; }

    public string CompleteMask { get; set; }

    public string FullMask { get; set; }

    public string DisplayPattern { get; set; }

    public string Mask { get; set; }

    public int? MaxChars { get; set; }

    public bool AutoShift { get; set; }

    public bool IsNewWord { get; set; }

    public string Culture { get; set; }

    public InputIcon InputIcon { get; set; }

    public List<string> Codes { get; set; }

    public List<string> CardBins { get; set; }
}
