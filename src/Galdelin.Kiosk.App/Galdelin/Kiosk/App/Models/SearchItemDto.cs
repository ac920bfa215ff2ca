/*
 * One search result as plain data: a service, the search text, and a start index and length.
 */
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Data.BusinessObjects.KioskServerProvider;

namespace Galdelin.Kiosk.App.Models
{
    public class SearchItemDto
    {
        public ServiceDto Service { get; set; }
        public string SearchText { get; set; }
        public int StartIndex { get; set; }
        public int Length { get; set; }
    }
}
