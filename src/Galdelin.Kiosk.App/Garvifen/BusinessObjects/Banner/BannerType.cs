/*
 * Banner kinds serialized by name: Service (1) and SecondMonitor (2), with no member for 0.
 */
namespace Garvifen.BusinessObjects.Banner
{
    using System.Runtime.Serialization;

    [DataContract(Name = "BannerType", Namespace = "")]
    public enum BannerType
    {
        [EnumMember]
        Service = 0x01,

        [EnumMember]
        SecondMonitor = 2
    }
}
