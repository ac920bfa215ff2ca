/*
 * Describes a banner: its id, its media item, the object it refers to and that object's kind, its
 * type and its show mode, plus an image location that prefers the media item's local path.
 */
namespace Garvifen.BusinessObjects.Banner
{
    using System;
    using Garvifen.BusinessObjects.Media;
    using System.Runtime.Serialization;

    [DataContract(Name = "Banner", Namespace = "")]
    public class Banner
    {
        /// <summary>
        /// Fallback image location, not serialized, and read only while Image is null.
        /// </summary>
        private Uri imagePath;

        [DataMember(EmitDefaultValue = false)]
        public int Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Multimedia Image { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ReferenceTypes ReferenceType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int ReferenceObjectId { get; set; }

        public Uri ImagePath
        {
            get
            {
                // While Image is set, its LocalPath is parsed into a new Uri on every read, and a
                // value given to the setter is ignored. A relative or malformed path throws
                // UriFormatException.
                return this.Image != null ? new Uri(this.Image.LocalPath) : imagePath;
            }
            set
            {
                imagePath = value;
            }
        }

        [DataMember]
        public BannerType BannerType { get; set; }

        [DataMember]
        public BannerShowMode ShowMode { get; set; }
    }
}
