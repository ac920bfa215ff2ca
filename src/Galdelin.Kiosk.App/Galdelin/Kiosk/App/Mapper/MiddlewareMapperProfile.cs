/*
 * Maps order products to and from their view model.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.Models;
using Garvifen.BusinessObjects;
using AutoMapper;

namespace Galdelin.Kiosk.App.Mapper;

using global::Utilities.ExtensionHelpers;

public class MiddlewareMapperProfile : Profile
{
    public MiddlewareMapperProfile()
    {
        // Products are ignored during member mapping and then appended in AfterMap, so the
        // destination's Products list must already exist, and mapping onto an existing view model
        // adds to its current items.
        CreateMap<OrderProducts, OrderProductsViewModel>()
            .ForMember(
                d => d.Products,
                opt => opt.Ignore()
            )
            .ForMember(
                d => d.CommissionsOverride,
                opt => opt.MapFrom(src => src.CommissionsOverride)
            ).ForMember(
                d => d.PayId,
                opt => opt.MapFrom(src => src.PayId)
            ).ForMember(
                d => d.PayId,
                opt => opt.MapFrom(src => src.PayId)
            )
            .AfterMap((s, d) => { d.Products.AddRange(s.Products); })
            ;

        // The reverse map relies only on AutoMapper's same-name convention.
        CreateMap<OrderProductsViewModel, OrderProducts>()
            ;
    }
}
