/*
 * Holds a list of service items with the selected key, plus input masks, an optional character
 * limit and optional label and tag UIDs.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties;

public class GenericServiceItems
{
    public List<GenericServiceItem> Items { get; set; }
    public string SelectedServiceKey { get; set; }

    public string FullMask { get; set; } 
    public int? MaxChars { get; set; }

    public string ProcessMask { get; set; }
    public string CompleteMask { get; set; }
    public int? InputLabelUid { get; set; }

    public int? InputTagUid { get; set; }
}
