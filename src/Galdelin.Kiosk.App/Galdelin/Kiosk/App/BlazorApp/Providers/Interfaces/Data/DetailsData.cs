/*
 * Plain data holder for one detail entry: name, key, value, an optional priority and two display
 * flags.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.Data
{
    public class DetailsData
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int? Priority { get; set; }
        public bool IsLast { get; set; }
        public bool IsMessage { get; set; }
    }
}
