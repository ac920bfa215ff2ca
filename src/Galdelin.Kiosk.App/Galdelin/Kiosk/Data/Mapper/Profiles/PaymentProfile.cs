/*
 * Defines two AutoMapper mappings that chain together: a live client session payment becomes a
 * stored payment record, and a stored record becomes a business payment. The session-to-record map
 * fills amounts, dates, parameters and commission and leaves sending, cassette and signature
 * fields for later steps. The record-to-business map renames fields, resolves the kiosk id through
 * a resolver, and finishes with an after-map action that signs the result. Both maps are
 * registered together when the profile is constructed.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Mapper.Mapper.Resolvers;
using Galdelin.Kiosk.Data.Mapper.Profiles.Actions;
using Galdelin.Kiosk.Data.Model.Payments;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class PaymentProfile : Profile
    {
        /// <summary>
        /// Each CreateMap call registers one source-to-destination pair. The two pairs are
        /// independent, so their order here does not matter.
        /// </summary>
        public PaymentProfile()
        {
            // Every member with the same name on both sides is copied by convention. The ForMember
            // calls only cover renamed fields, plus DealerCommAmount and KioskIdAdd, which stay
            // unset. AfterMap runs once all members are assigned, so SignPaymentAction sees the
            // final PayID, dates, status and KioskId.
            CreateMap<Model.Payments.Payment, Garvifen.BusinessObjects.Payments.Payment>()
                .ForMember(dest => dest.DealerCommAmount, opt => opt.Ignore())
                .ForMember(dest => dest.PayID, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.ParentPayID, opt => opt.MapFrom(x => x.ParenveldeNixId))
                .ForMember(dest => dest.PayMethodID, opt => opt.MapFrom(x => x.PaymentMethod))
                .ForMember(dest => dest.TimeOpened, opt => opt.MapFrom(x => x.OpenDate))
                .ForMember(dest => dest.TimeClosed, opt => opt.MapFrom(x => x.CloseDate))

                .ForMember(dest => dest.ParentPayID, opt => opt.MapFrom(x => x.ParenveldeNixId))

                .ForMember(dest => dest.PayDesc, opt => opt.MapFrom(x => x.Description))
                .ForMember(dest => dest.CommId, opt => opt.MapFrom(x => x.CommissionId))
                .ForMember(dest => dest.StatusCodeId, opt => opt.MapFrom(x => x.Status))

                .ForMember(dest => dest.Cassette, opt => opt.MapFrom(x => x.Cassette))

                .ForMember(dest => dest.Sign, opt => opt.MapFrom(x => x.Sign))

                .ForMember(dest => dest.KioskIdAdd, opt => opt.Ignore())
                .ForMember(dest => dest.KioskId, opt => opt.MapFrom<KioskIdResolver>())
                .ForMember(dest => dest.PaymentSource, opt => opt.MapFrom(x => x.PaymentSource))

                .AfterMap<SignPaymentAction>();

            // Members marked Ignore keep whatever value the new Payment starts with, which leaves
            // close and send dates, bills, cassette, signature and receipt unfilled at this stage.
            // Params takes only the variables that pass IsIsPaymentParam. RequestedAmount becomes
            // null when ExternalId is null or empty; with ExternalId "A1" and UserMoneyInput 500
            // it is 500. CommissionId is the server's id of the UsedCommission (its commId), null
            // when none is set.
            CreateMap<Common.Interfaces.ClientService.IClienveldeNix, Model.Payments.Payment>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.PaymentId))
                .ForMember(dest => dest.CashAmount, opt => opt.MapFrom(x => x.TotalCashSum))
                .ForMember(dest => dest.CommAmount, opt => opt.MapFrom(x => x.TotalCommSum))
                .ForMember(dest => dest.PayAmount, opt => opt.MapFrom(x => x.TotalPaySum))
                .ForMember(dest => dest.PaymentSource, opt => opt.MapFrom(x => x.PaymentSource))
                .ForMember(dest => dest.OpenDate, opt => opt.MapFrom(x => x.PaymentDate))
                .ForMember(dest => dest.CloseDate, opt => opt.Ignore())
                .ForMember(dest => dest.SendDate, opt => opt.Ignore())
                .ForMember(dest => dest.Bills, opt => opt.Ignore())
                .ForMember(dest => dest.CassetteId, opt => opt.Ignore())
                .ForMember(dest => dest.Cassette, opt => opt.Ignore())
                .ForMember(dest => dest.ParenveldeNixId, src => src.MapFrom(x => x.ParentPayID))
                .ForMember(dest => dest.ParenveldeNix, opt => opt.Ignore())
                .ForMember(dest => dest.Description, src => src.MapFrom(x => x.StatusMessage))
                .ForMember(dest => dest.Sign, opt => opt.Ignore())
                .ForMember(dest => dest.Params, opt => opt.MapFrom(x => x.Variables.GetAllByType(x => x.IsIsPaymentParam())))
                .ForMember(dest => dest.NcpId, opt => opt.Ignore())
                .ForMember(dest => dest.Receipt, opt => opt.Ignore())
                .ForMember(dest => dest.PaymentSystemId, opt => opt.Ignore())
                .ForMember(dest => dest.Properties, src => src.MapFrom(x => x.RequisitesString))
                .ForMember(dest => dest.RequestedAmount, opt => opt.MapFrom(x => string.IsNullOrEmpty(x.ExternalId)
                                                                                    ? default(decimal?)
                                                                                    : x.UserMoneyInput))
                .ForMember(dest => dest.CommissionId, opt => opt.MapFrom(x => x.UsedCommission != null ? x.UsedCommission.ServerCommId : default(long?)));
        }
    }
}
