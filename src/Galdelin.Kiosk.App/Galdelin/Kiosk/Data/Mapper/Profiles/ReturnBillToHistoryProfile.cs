/*
 * Maps a stored record of a returned banknote to the business ReturnBillToHistory object, in one
 * direction only. Every field keeps its name except the key.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Garvifen.BusinessObjects.Bills;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class ReturnBillToHistoryProfile : Profile
    {
        public ReturnBillToHistoryProfile()
        {
            // Only Id is renamed, to BillReturnId; the other mappings name identical members and
            // state the same copy AutoMapper would make by name.
            CreateMap<BillsReturnHistory, ReturnBillToHistory>()
                .ForMember(dest => dest.BillReturnId, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.Denomination, opt => opt.MapFrom(x => x.Denomination))
                .ForMember(dest => dest.ReturnedAt, opt => opt.MapFrom(x => x.ReturnedAt))
                .ForMember(dest => dest.CassId, opt => opt.MapFrom(x => x.CassId))
                .ForMember(dest => dest.PayId, opt => opt.MapFrom(x => x.PayId))
                .ForMember(dest => dest.TimeSent, opt => opt.MapFrom(x => x.TimeSent));
        }
    }
}
