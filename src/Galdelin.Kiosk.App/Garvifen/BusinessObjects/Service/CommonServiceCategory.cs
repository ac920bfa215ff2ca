/*
 * Categories used to group payable services, sent by data contract with an empty namespace and
 * also marked Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    [DataContract(Name="CommonServiceCategory", Namespace="")]
    [Serializable]
    public enum CommonServiceCategory
    {
        /// <summary>
        /// None of the members has an explicit number, so values follow declaration order from None
        /// at zero, and inserting a member mid-list shifts every later value.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        CardReplenishment,
        [EnumMember]
        Mobile,
        [EnumMember]
        AdministrativeServices,
        [EnumMember]
        Insurance,
        [EnumMember]
        Сommunal,
        [EnumMember]
        LoanRepayment,
        [EnumMember]
        Internet,
        [EnumMember]
        MobileWithIncreasedLimit,
        [EnumMember]
        Fines,
        [EnumMember]
        HousingAndCommunalServices,
        [EnumMember]
        TV,
        [EnumMember]
        OnlineСasino
    }
}
