/*
 * Holds a client's address as a Place plus street and house strings, linked to its owner by
 * ClientId; marked Serializable.
 */
using Garvifen.BusinessObjects;

namespace Garvifen.BusinessObjects.KioskApi.Data
{
    [Serializable]
    public class ClientAddress
    {
        public long AddressId { get; set; }
        public Place PlaceId { get; set; }
        public string Street { get; set; }
        public string House { get; set; }
        public int ClientId { get; set; }
    }
}
