/*
 * Configures AutoMapper to unwrap kiosk API results for verification pages. Two kinds of response
 * become VerificationResponseData, and the live-fields result becomes RetrieveLiveValuesResponse.
 * Every configured member is read from the result's Data payload.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.GenericPageProperties.Responses;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Mapper;

public class VerificationMapperProfile : Profile
{
    public VerificationMapperProfile()
    {
        // Fields-to-fill answers have no verified client, so the name is ignored and the page
        // refresh flag is fixed to false. The header, next-page and new-id values pass through
        // unchanged.
        CreateMap<KioskApiResult<VerificationFieldsToFillResponse>, VerificationResponseData>()
            .ForMember(d => d.Properties, opt => opt.MapFrom(src => src.Data.Properties))
            .ForMember(d => d.VerifiedClientFullName, opt => opt.Ignore())
            .ForMember(d => d.HideHeader, opt => opt.MapFrom(src => src.Data.HideHeader))
            .ForMember(d => d.RefreshPage, opt => opt.MapFrom(src => false))
            .ForMember(d => d.LoadNextVerificationPage, opt => opt.MapFrom(src => src.Data.LoadNextVerificationPage))
            .ForMember(d => d.NewVerificationId, opt => opt.MapFrom(src => src.Data.NewVerificationId));

        // Copies the owner key and current values from the live-fields payload.
        CreateMap<KioskApiResult<VerificationLiveFieldsResponse>, RetrieveLiveValuesResponse>()
            .ForMember(d => d.OwnerKey, opt => opt.MapFrom(src => src.Data.OwnerKey))
            .ForMember(d => d.Values, opt => opt.MapFrom(src => src.Data.Values));

        // Field-validation answers supply the client's full name and their own refresh flag, in
        // place of the ignored name and the constant false used for fields-to-fill answers.
        CreateMap<KioskApiResult<VerificationValidateFieldsResponse>, VerificationResponseData>()
            .ForMember(d => d.Properties, opt => opt.MapFrom(src => src.Data.Properties))
            .ForMember(d => d.VerifiedClientFullName, opt => opt.MapFrom(src => src.Data.ClientFullName))
            .ForMember(d => d.RefreshPage, opt => opt.MapFrom(src => src.Data.RefreshPage))
            .ForMember(d => d.HideHeader, opt => opt.MapFrom(src => src.Data.HideHeader))
            .ForMember(d => d.LoadNextVerificationPage, opt => opt.MapFrom(src => src.Data.LoadNextVerificationPage))
            .ForMember(d => d.NewVerificationId, opt => opt.MapFrom(src => src.Data.NewVerificationId));
    }
}
