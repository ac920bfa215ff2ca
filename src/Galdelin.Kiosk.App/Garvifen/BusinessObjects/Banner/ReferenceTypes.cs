/*
 * Kind of object a banner's ReferenceObjectId points to. Numbering starts at 1, so the later
 * members take 2, 3 and 4 implicitly.
 */
namespace Garvifen.BusinessObjects.Banner
{
    using System.Runtime.Serialization;

    [DataContract(Name = "ReferenceTypes", Namespace = "")]
    public enum ReferenceTypes
    {
        [EnumMember]
        ReferenceToService = 1,

        [EnumMember]
        ReferenceToServiceGroup,

        [EnumMember]
        ReferenceToSecondMonitor,

        [EnumMember]
        ReferenceToGroup
    }
}
