/*
 * Maps note acceptance settings from business objects to stored records and renames Allowed to
 * CanAccept.
 */
using System;
using AutoMapper;
using Garvifen.BusinessObjects.Bills;
using Models = Galdelin.Kiosk.Data.Model.Payments;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class BillAcceptInfoProfile : Profile
    {
        public BillAcceptInfoProfile()
        {
            // TimeAdded is stamped with the local current time when the mapping runs, not taken
            // from the source.
            CreateMap<BillAcceptInfo, Models.BillAcceptInfo>()
                .ForMember(dest => dest.Denomination, opt => opt.MapFrom(x => x.Denomination))
                .ForMember(dest => dest.CanAccept, opt => opt.MapFrom(x => x.Allowed))
                .ForMember(dest => dest.SaveInPayout, opt => opt.MapFrom(x => x.SaveInPayout))
                .ForMember(dest => dest.TimeAdded, opt => opt.MapFrom(x => DateTime.Now));
        }
    }
}
