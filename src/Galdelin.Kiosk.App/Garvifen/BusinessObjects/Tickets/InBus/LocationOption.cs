/*
 * A language and parameter pair; with no JsonProperty attributes, Newtonsoft binds it by property
 * name.
 */
namespace Garvifen.BusinessObjects.Tickets.InBus
{
    public class LocationOption
    {
        public string Language { get; set; }
        public string Parameter { get; set; }
    }
}
