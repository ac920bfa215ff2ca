/*
 * Value type identifying one train run by name, stations, departure and arrival times and travel
 * time, with equality over all six, so two separately parsed copies compare equal. Json.NET writes
 * only the JsonProperty members under short keys because of OptIn, and DataContractSerializer
 * writes only the data members, so TravelTimeTS appears in neither.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.UZ
{
    [DataContract(Namespace = "")]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Train
    {
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("n")]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("ds")]
        public string DepartureStation { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("as")]
        public string ArrivalStation { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("dd")]
        public DateTime DepartureDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("ad")]
        public DateTime ArrivalDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("t")]
        public int TravelTime { get; set; }

        /// <summary>
        /// TravelTime counts minutes: 135 becomes 2 hours 15 minutes.
        /// </summary>
        public TimeSpan TravelTimeTS { get { return TimeSpan.FromMinutes(TravelTime); } }

        /// <summary>
        /// Strings compare ordinally and dates by ticks, so times with the same ticks but a
        /// different DateTimeKind still count as equal.
        /// </summary>
        public bool Equals(Train other)
        {
            return string.Equals(Name, other.Name) && string.Equals(DepartureStation, other.DepartureStation) && string.Equals(ArrivalStation, other.ArrivalStation) && DepartureDate.Equals(other.DepartureDate) && ArrivalDate.Equals(other.ArrivalDate) && TravelTime == other.TravelTime;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Train && Equals((Train)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing; it
            // uses the same six fields as Equals, so equal trains hash alike.
            unchecked
            {
                var hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DepartureStation != null ? DepartureStation.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ArrivalStation != null ? ArrivalStation.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DepartureDate.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrivalDate.GetHashCode();
                hashCode = (hashCode * 397) ^ TravelTime;
                return hashCode;
            }
        }

        public static bool operator ==(Train c1, Train c2)
        {
            return c1.Equals(c2);
        }
        public static bool operator !=(Train c1, Train c2)
        {
            return !(c1 == c2);
        }
    }
}
