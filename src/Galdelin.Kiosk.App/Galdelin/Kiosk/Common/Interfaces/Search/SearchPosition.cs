/*
 * Where the search text was found in a service's search keys.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Search
{
    public class SearchPosition
    {
        public int StartIndex { get; set; }

        public int Length { get; set; }
    }
}
