/*
 * Holds a keyed table of string rows plus string settings for those rows. The constructor creates
 * empty collections and the setters are private, so Rows and RowConfig start non-null and callers
 * fill them in place.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects
{
    public class LookupData
    {
        public LookupData(string key)
        {
            Key = key;
            Rows = new List<List<string>>();
            RowConfig = new Dictionary<string, string>();
        }

        public string Key { get; private set; }
        public List<List<string>> Rows { get; private set; }
        public Dictionary<string, string> RowConfig { get; private set; }
    }
}
