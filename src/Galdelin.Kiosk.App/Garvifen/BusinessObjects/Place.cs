/*
 * Describes a place by id, optional parent place id, name, type and region code. Equality goes by
 * PlaceID and sorting by PlaceName, and the optional parent id is left out of XmlSerializer output
 * when null.
 */
using System;
using System.Xml.Serialization;

namespace Garvifen.BusinessObjects
{
    [System.Runtime.Serialization.DataContract(Name = "Place", Namespace = "")]
    public class Place: IComparable
    {
        public Place()
        {

        }

        public Place(string placeName, int placeType, decimal placeId, decimal? supperPlaceId, int? regionCod)
        {
            PlaceID = placeId;
            SuperPlaceID = supperPlaceId;
            PlaceName = placeName;
            PlaceType = placeType;
            RegionCod = regionCod;
        }

        public override string ToString()
        {
            return PlaceName;
        }

        /// <summary>
        /// Orders by PlaceName with string.CompareTo, which is culture-sensitive. A null or
        /// non-Place argument throws ArgumentException, and a null PlaceName on this instance
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
		{
			if (obj is Place c)
				return PlaceName.CompareTo(c.PlaceName);

			throw new ArgumentException("Object is not a Place");
		}

        /// <summary>
        /// Convert.ToInt32 rounds PlaceID to the nearest integer with ties to even, so 2.5 becomes
        /// 2, and it throws OverflowException when PlaceID is outside the int range.
        /// </summary>
        public override int GetHashCode()
        {
            return Convert.ToInt32(PlaceID);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is Place c)) return false;
            return this.PlaceID == c.PlaceID;
        }

        #region Properties

        [System.Runtime.Serialization.DataMember]
        [ObjectLogger(SearchKey = true)]
        public decimal PlaceID { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement(IsNullable = true)]
        public decimal? SuperPlaceID { get; set; }

        // do not delete! used for XmlSerializer.
        public bool ShouldSerializeSuperPlaceID()
        {
            // XmlSerializer looks for a method named ShouldSerialize plus the property name;
            // returning false omits the SuperPlaceID element entirely instead of writing it as
            // nil.
            return SuperPlaceID != null;
        }

        [System.Runtime.Serialization.DataMember]
        public string PlaceName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int PlaceType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? RegionCod { get; set; }

        #endregion
    }
}
