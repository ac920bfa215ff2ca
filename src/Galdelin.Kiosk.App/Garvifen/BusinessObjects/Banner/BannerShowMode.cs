/*
 * Banner audience: everyone (0) or services only (1).
 */
namespace Garvifen.BusinessObjects.Banner
{
    using System.Runtime.Serialization;

    [DataContract(Name = "BannerShowMode", Namespace = "")]
    public enum BannerShowMode
    {
        [EnumMember]
        ForAll = 0x00,

        [EnumMember]
        ForServiceOnly = 0x01
    }
}
