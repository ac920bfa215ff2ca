/*
 * What a communal select-value page lists: its header and title (translation keys, null for the
 * pages' defaults), the icon shown beside every value and the values to choose from.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.CommunalProperties
{
    public class SelectValuePageData
    {
        public string Header { get; set; }

        public string Title { get; set; }

        public InputIcon InputIcon { get; set; }

        public List<SelectValue> SelectValues { get; set; }
    }

    /// <summary>
    /// One choice of a select-value page; Value is the text shown and searched.
    /// </summary>
    public class SelectValue
    {
        public string Value { get; set; }
    }
}
