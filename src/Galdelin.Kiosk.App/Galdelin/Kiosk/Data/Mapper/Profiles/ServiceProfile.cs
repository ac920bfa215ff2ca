/*
 * Converts a back-office ServiceInfo record into the kiosk's Service model, and that Service into
 * a ClientService, through two AutoMapper maps. The first map flattens the nested Service object
 * into the model. It prefers the pay commissions over the general ones, drops duplicate page
 * parameters and picks logo and icon media out of the parameter list by name. The second map turns
 * those media records into path strings and chooses the display name. It hands IsActive,
 * IsFreeCommission and PayMethods to resolver classes. Both maps exist only once the constructor
 * runs, when the profile is added to a mapper configuration.
 */
using System.Linq;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Data.Mapper.Mapper.Resolvers;
using Galdelin.Kiosk.Data.Mapper.Profiles.Resolvers;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.ClientServices;

namespace Galdelin.Kiosk.Data.Mapper.Profiles;

/// <summary>
/// Has no fields or other members, so its behaviour depends only on the two CreateMap calls in the
/// constructor. Destination members not named in either map fall back to AutoMapper's same-name
/// convention, so renaming a property on either side can change what gets copied without any change
/// here.
/// </summary>
public class ServiceProfile : AutoMapper.Profile
{
    /// <summary>
    /// The order of the two CreateMap calls does not matter, because AutoMapper looks maps up by
    /// type pair. The second map therefore works on any Service, whether or not the first map built
    /// it. Nested members such as Currency, ServiceGroup, Provider, ServiceCategory, Translations
    /// and Commissions are converted through whatever maps the configuration holds for their types,
    /// and this profile declares none of them.
    /// </summary>
    public ServiceProfile()
    {
        // Commissions take PayCommissions whenever it is non-null, even if empty, and Commissions
        // otherwise. ServiceParams keeps the first parameter per PageParamId, so two rows with id
        // 7 collapse to the earlier one. Each image id and object read the first parameter with
        // the matching name, type 3 and a set Multimedia. Both use the same filter, so they agree,
        // and with no match both get their default. EntryPage takes the VarcharValue of the first
        // parameter named EntryPage, whatever its type. Button, Rate, Hash and InTechnicalBrake
        // are left unset. Join rows take ServiceId from ServiceInfo.ID.
        CreateMap<Garvifen.BusinessObjects.Service.ServiceInfo, Galdelin.Kiosk.Data.Model.Services.Service>()
            .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.Service.ServiceID))
            .ForMember(dest => dest.ParentButtonId, opt => opt.MapFrom(x => x.Service.ParentButtonId))
            .ForMember(dest => dest.Button, opt => opt.Ignore())
            .ForMember(dest => dest.Rate, opt => opt.Ignore())
            .ForMember(dest => dest.Name, opt => opt.MapFrom(x => x.Service.ServiceName))
            .ForMember(dest => dest.Hash, opt => opt.Ignore())
            .ForMember(dest => dest.IntegrityData, opt => opt.MapFrom(x => x.Service.IntegrityData))
            .ForMember(dest => dest.NameLanguageId,
                opt => opt.MapFrom(x => x.Service.ServiceLanguage != null ? (int)x.Service.ServiceLanguage.LanguageId : (int?)null))
            .ForMember(dest => dest.NameTranslations,
                opt => opt.MapFrom(x => NameTranslationsFactory.Create(x.Service.ServiceLanguage)))
            .ForMember(dest => dest.Description, opt => opt.MapFrom(x => x.Service.ServiceDescription))
            .ForMember(dest => dest.CurrencyId, opt => opt.MapFrom(x => x.Service.Currency.CurrencyID))
            .ForMember(dest => dest.Currency, opt => opt.MapFrom(x => x.Service.Currency))
            .ForMember(dest => dest.ProblemCheckTemplate, opt => opt.MapFrom(x => x.Service.ProblemCheckTepmlate))
            .ForMember(dest => dest.MinFirstBill, opt => opt.MapFrom(x => x.Service.FirstBill))
            .ForMember(dest => dest.ServiceGroupId, opt => opt.MapFrom(x => x.Service.ServicesGroup.GroupID))
            .ForMember(dest => dest.ServiceGroup, opt => opt.MapFrom(x => x.Service.ServicesGroup))
            .ForMember(dest => dest.ProviderId, opt => opt.MapFrom(x => x.Service.Provider.ProviderID))
            .ForMember(dest => dest.MinAppVersion, opt => opt.MapFrom(x => x.Service.MinDispVersion))
            .ForMember(dest => dest.MaxAppVersion, opt => opt.MapFrom(x => x.Service.MaxDispVersion))
            .ForMember(dest => dest.Translations, opt => opt.MapFrom(x => x.Service.Language))
            .ForMember(dest => dest.Commissions,
                opt => opt.MapFrom(x => x.PayCommissions != null ? x.PayCommissions : x.Commissions))
            .ForMember(dest => dest.SearchKeys, opt => opt.MapFrom(x => x.Service.SearchKeys))
            .ForMember(dest => dest.PayMin, opt => opt.MapFrom(x => x.Service.PayMin))
            .ForMember(dest => dest.PayMax, opt => opt.MapFrom(x => x.Service.PayMax))
            .ForMember(dest => dest.CheckTemplate, opt => opt.MapFrom(x => x.Service.CheckTemplate))
            .ForMember(dest => dest.OnlineValidation, opt => opt.MapFrom(x => x.Service.OnlineValidation))
            .ForMember(dest => dest.Activated, opt => opt.MapFrom(x => x.Service.Activated))
            .ForMember(dest => dest.NotUse, opt => opt.MapFrom(x => x.Service.NotUse))
            .ForMember(dest => dest.GroupPriority, opt => opt.MapFrom(x => x.Service.GroupPriority))
            .ForMember(dest => dest.Position, opt => opt.MapFrom(x => x.Service.Position))
            .ForMember(dest => dest.Provider, opt => opt.MapFrom(x => x.Service.Provider))
            .ForMember(dest => dest.ServiceParams, opt => opt.MapFrom(x => x.Service.ServiceParams.GroupBy(param => param.PageParamId)
                .Select(group => group.First())))
            .ForMember(dest => dest.AllowPartialPay, opt => opt.MapFrom(x => x.Service.AllowPartialPay))
            .ForMember(dest => dest.PayMaxVerified, opt => opt.MapFrom(x => x.Service.PayMaxVerified))
            .ForMember(dest => dest.VerificationAllowed, opt => opt.MapFrom(x => x.Service.VerificationAllowed))
            .ForMember(dest => dest.MainPriority, opt => opt.MapFrom(x => x.Service.MainPriority))
            .ForMember(dest => dest.NewPriority, opt => opt.MapFrom(x => x.Service.NewPriority))
            .ForMember(dest => dest.Importance, opt => opt.MapFrom(x => x.Service.Importance))
            .ForMember(dest => dest.OfficialName, opt => opt.MapFrom(x => x.Service.OfficialName))
            .ForMember(dest => dest.InTechnicalBrake, opt => opt.Ignore())
            .ForMember(dest => dest.NeedPhoneConfirmation, opt => opt.MapFrom(x => x.Service.NeedPhoneConfirmation))
            .ForMember(dest => dest.MaxNonIdentifiedSum, opt => opt.MapFrom(x => x.Service.MaxNonIdentifiedSum))
            .ForMember(dest => dest.AllowDuplicatesPayments, opt => opt.MapFrom(x => x.Service.AllowDuplicatesPayments))
            .ForMember(dest => dest.ValidationTimeout, opt => opt.MapFrom(x => x.Service.ValidationTimeout))
            .ForMember(dest => dest.ServiceCategoryId,
                opt => opt.MapFrom(x => x.Service != null && x.Service.ServiceCategory != null ? x.Service.ServiceCategory.ServiceCategoryId : (int?)null))
            .ForMember(dest => dest.ServiceCategory, opt => opt.MapFrom(x => x.Service.ServiceCategory))
            .ForMember(dest => dest.NfcPriority, opt => opt.MapFrom(x => x.Service.NfcPriority))
            .ForMember(dest => dest.IsPayoutService, opt => opt.MapFrom(x => x.Service.IsPayoutService))
            .ForMember(dest => dest.IsChewed, opt => opt.MapFrom(x => x.Service.IsChewed))
            .ForMember(dest => dest.IsExcludedFromCart, opt => opt.MapFrom(x => x.Service.IsExcludedFromCart))

            .ForMember(dest => dest.ImageId, opt => opt.MapFrom(x => x.Service.ServiceParams.Where(p => p.PageParamName == "LogoImage" && p.PageParamType == 3 && p.Multimedia != null)
                .Select(m => m.Multimedia.MultimediaId).FirstOrDefault()))
            .ForMember(dest => dest.Image, opt => opt.MapFrom(x =>
                x.Service.ServiceParams.Where(p => p.PageParamName == "LogoImage" && p.PageParamType == 3 && p.Multimedia != null)
                    .Select(m => m.Multimedia).FirstOrDefault()))
            .ForMember(dest => dest.TopImageId, opt => opt.MapFrom(x => x.Service.ServiceParams.Where(p => p.PageParamName == "TopLogoImage" && p.PageParamType == 3 && p.Multimedia != null)
                .Select(m => m.Multimedia.MultimediaId).FirstOrDefault()))
            .ForMember(dest => dest.TopImage,
                opt => opt.MapFrom(x => x.Service.ServiceParams.Where(p => p.PageParamName == "TopLogoImage" && p.PageParamType == 3 && p.Multimedia != null)
                    .Select(m => m.Multimedia).FirstOrDefault()))
            .ForMember(dest => dest.TopImageDisabledId,
                opt => opt.MapFrom(x => x.Service.ServiceParams
                    .Where(p => p.PageParamName == "TopLogoImageDisabled" && p.PageParamType == 3 && p.Multimedia != null)
                    .Select(m => m.Multimedia.MultimediaId).FirstOrDefault()))
            .ForMember(dest => dest.TopImageDisabled,
                opt => opt.MapFrom(x =>
                    x.Service.ServiceParams.Where(p => p.PageParamName == "TopLogoImageDisabled" && p.PageParamType == 3 && p.Multimedia != null)
                        .Select(m => m.Multimedia).FirstOrDefault()))
            .ForMember(dest => dest.IconForServiceInGroupId,
                opt => opt.MapFrom(
                    x => x.Service.ServiceParams.Where(p => p.PageParamName == "IconForServiceInGroup" && p.PageParamType == 3 && p.Multimedia != null)
                        .Select(m => m.Multimedia.MultimediaId).FirstOrDefault()))
            .ForMember(dest => dest.IconForServiceInGroup,
                opt => opt.MapFrom(x =>
                    x.Service.ServiceParams.Where(p => p.PageParamName == "IconForServiceInGroup" && p.PageParamType == 3 && p.Multimedia != null)
                        .Select(m => m.Multimedia).FirstOrDefault()))
            .ForMember(dest => dest.IconForServiceInGroupDisabledId,
                opt => opt.MapFrom(x => x.Service.ServiceParams
                    .Where(p => p.PageParamName == "IconForServiceInGroupDisabled" && p.PageParamType == 3 && p.Multimedia != null)
                    .Select(m => m.Multimedia.MultimediaId).FirstOrDefault()))
            .ForMember(dest => dest.IconForServiceInGroupDisabled,
                opt => opt.MapFrom(x =>
                    x.Service.ServiceParams.Where(p => p.PageParamName == "IconForServiceInGroupDisabled" && p.PageParamType == 3 && p.Multimedia != null)
                        .Select(m => m.Multimedia).FirstOrDefault()))
            .ForMember(dest => dest.EntryPage, opt => opt.MapFrom(x =>
                x.Service.ServiceParams.Where(p => p.PageParamName == "EntryPage")
                    .Select(m => m.VarcharValue).FirstOrDefault()))
            .ForMember(dest => dest.ServicesXServiceGroups,
                opt => opt.MapFrom(x => x.Service.ServiceGroups
                    .Select(i => new ServicesXServiceGroups() { ServiceGroupId = i.GroupID, ServiceId = x.ID })
                    .ToList()));

        // Each image URL is the Path of the matching media record. AutoMapper's null handling in
        // MapFrom member chains gives a null URL when the service has no such image. Name shows
        // OfficialName unless it is null or empty: Name "Water" with OfficialName "" gives
        // "Water", while OfficialName "City Water Supply" replaces it. IsActive, IsFreeCommission
        // and PayMethods are computed by resolver classes, and PaymentsCount is left unset.
        // Buttons and Groups unwrap the join rows. Rows built by the first map set only
        // ServiceGroupId and ServiceId, so Groups holds ServiceGroup objects only once that
        // navigation is filled.
        CreateMap<Galdelin.Kiosk.Data.Model.Services.Service, Galdelin.Kiosk.Processing.ClientServices.ClientService>()
            .ForMember(o => o.ImageUrl, m => m.MapFrom(o => o.Image.Path))
            .ForMember(o => o.TopImageUrl, m => m.MapFrom(o => o.TopImage.Path))
            .ForMember(o => o.TopImageDisabledUrl, m => m.MapFrom(o => o.TopImageDisabled.Path))
            .ForMember(o => o.IconForServiceInGroupUrl, m => m.MapFrom(o => o.IconForServiceInGroup.Path))
            .ForMember(o => o.IconForServiceInGroupDisabledUrl, m => m.MapFrom(o => o.IconForServiceInGroupDisabled.Path))
            .ForMember(o => o.GroupPriority, m => m.MapFrom(o => o.GroupPriority))
            .ForMember(o => o.MainPriority, m => m.MapFrom(o => o.MainPriority))
            .ForMember(o => o.NewPriority, m => m.MapFrom(o => o.NewPriority))
            .ForMember(o => o.Name, m => m.MapFrom(o => string.IsNullOrEmpty(o.OfficialName) ? o.Name : o.OfficialName))
            .ForMember(dest => dest.IsActive, opt => opt.MapFrom<ServiceIsActiveResolver>())
            .ForMember(dest => dest.IsFreeCommission, opt => opt.MapFrom<IsFreeCommissionResolver>())
            .ForMember(dest => dest.IsExcludedFromCart, opt => opt.MapFrom(x => x.IsExcludedFromCart))
            .ForMember(dest => dest.PaymentsCount, opt => opt.Ignore())
            .ForMember(dest => dest.Buttons, opt => opt.MapFrom(x => x.ServicesXButtons.Select(x => x.Button)))
            .ForMember(dest => dest.Groups, opt => opt.MapFrom(x => x.ServicesXServiceGroups.Select(x => x.ServiceGroup)))
            .ForMember(dest => dest.PayMethods, opt => opt.MapFrom<ServicePayMethodsResolver>());
    }
}
