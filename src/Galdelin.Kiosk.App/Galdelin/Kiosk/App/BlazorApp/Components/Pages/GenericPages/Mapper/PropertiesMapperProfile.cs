/*
 * An AutoMapper profile that converts on-screen input fields to stored page-field definitions and
 * back again. The two base maps use Include, so mapping through the BaseInput or Property base
 * type still produces the matching derived type, using the pair maps further down for its members.
 * The pair maps copy members by matching names. A few members are filled by hand, such as the date
 * parts, the chosen list item and default values. When building an input, ShowInput and
 * IsInputComplete are always ignored, so the input keeps whatever values it is created with.
 */
using System;
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Mapper;

/// <summary>
/// The maps apply only once this profile has been added to an AutoMapper configuration.
/// </summary>
public class PropertiesMapperProfile : Profile
{
    public PropertiesMapperProfile()
    {
        // Each Include pair needs its own CreateMap below. The included map supplies the member
        // rules, and the base map only chooses the runtime type.
        CreateMap<BaseInput, Property>()
            .Include<SimpleInput, SimpleProperty>()
            .Include<InfoData, InfoProperty>()
            .Include<NumberInput, SumProperty>()
            .Include<AddressInput, AddressProperty>()
            .Include<CardReaderInput, CardReaderProperty>()
            .Include<CounterInput, CounterProperty>()
            .Include<CountersInput, CountersProperty>()
            .Include<DateInput, DateProperty>()
            .Include<BirthDateInput, BirthDateProperty>()
            .Include<LookupListInput, ListProperty>()
            .Include<SelectInput, SelectProperty>()
            .Include<LogicalInput, LogicalProperty>()
            .Include<QrInput, QrProperty>()
            .Include<OrdersInput, OrdersProperty>()
            .Include<PeriodInput, PeriodProperty>();

        // ShowInput and IsInputComplete are ignored here on the base map and again on every
        // derived map. This way no stored value ever overwrites them.
        CreateMap<Property, BaseInput>()
            .Include<SimpleProperty, SimpleInput>()
            .Include<InfoProperty, InfoData>()
            .Include<SumProperty, NumberInput>()
            .Include<AddressProperty, AddressInput>()
            .Include<CardReaderProperty, CardReaderInput>()
            .Include<CounterProperty, CounterInput>()
            .Include<CountersProperty, CountersInput>()
            .Include<DateProperty, DateInput>()
            .Include<BirthDateProperty, BirthDateInput>()
            .Include<ListProperty, LookupListInput>()
            .Include<SelectProperty, SelectInput>()
            .Include<LogicalProperty, LogicalInput>()
            .Include<QrProperty, QrInput>()
            .Include<PeriodProperty, PeriodInput>()
            .Include<OrdersProperty, OrdersInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        // Members are copied by matching names only, with no custom rules.
        CreateMap<SimpleInput, SimpleProperty>();
        // A stored field with no KeyboardType gets the Telephone keyboard, so a null never reaches
        // the input.
        CreateMap<SimpleProperty, SimpleInput>()
            .ForMember(d => d.KeyboardType,
                opt => opt.MapFrom(src => src.KeyboardType ?? KeyboardType.Telephone))
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<InfoData, InfoProperty>();
        CreateMap<InfoProperty, InfoData>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<NumberInput, SumProperty>();
        CreateMap<SumProperty, NumberInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<AddressInput, AddressProperty>();
        CreateMap<AddressProperty, AddressInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<CardReaderInput, CardReaderProperty>();
        CreateMap<CardReaderProperty, CardReaderInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<CounterInput, CounterProperty>();
        CreateMap<CounterProperty, CounterInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<CountersInput, CountersProperty>();
        CreateMap<CountersProperty, CountersInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        // DateValue is split into its parts. For example, a DateValue on the 5th of March gives
        // Day 5 and Month 3, plus its year. An empty DateValue makes all three parts null.
        CreateMap<DateInput, DateProperty>()
            .ForMember(d => d.Day, opt => opt.MapFrom(src => src.DateValue.HasValue ? (int?)src.DateValue.Value.Day : null))
            .ForMember(d => d.Month, opt => opt.MapFrom(src => src.DateValue.HasValue ? (int?)src.DateValue.Value.Month : null))
            .ForMember(d => d.Year, opt => opt.MapFrom(src => src.DateValue.HasValue ? (int?)src.DateValue.Value.Year : null));

        // Date and DateValue are both built from the same three parts. If any part is missing,
        // both are null. If the parts do not form a real date, such as Month 13 or Day 31 in a
        // 30-day month, the DateTime constructor throws and the mapping fails.
        CreateMap<DateProperty, DateInput>()
            .ForMember(d => d.Date,
                opt => opt.MapFrom(src =>
                    src.Year.HasValue && src.Month.HasValue && src.Day.HasValue
                        ? new DateTime((int)src.Year, (int)src.Month, (int)src.Day)
                        : (DateTime?)null))
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore())
            .ForMember(d => d.DateValue,
                opt => opt.MapFrom(s =>
                    s.Year.HasValue && s.Month.HasValue && s.Day.HasValue
                        ? new DateTime(s.Year.Value, s.Month!.Value, s.Day!.Value)
                        : (DateTime?)null));

        // Unlike DateInput, the birth date already keeps separate parts, so they are copied one to
        // one with no DateTime in between.
        CreateMap<BirthDateInput, BirthDateProperty>()
            .ForMember(d => d.Day, opt => opt.MapFrom(src => src.Day))
            .ForMember(d => d.Month, opt => opt.MapFrom(src => src.Month))
            .ForMember(d => d.Year, opt => opt.MapFrom(src => src.Year));
        // MinDate and MaxDate have no stored counterpart and keep the values the input is created
        // with.
        CreateMap<BirthDateProperty, BirthDateInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore())
            .ForMember(d => d.MinDate, opt => opt.Ignore())
            .ForMember(d => d.MaxDate, opt => opt.Ignore());

        // Only the chosen item's Key and Val are stored. The rest of the list is not kept.
        CreateMap<LookupListInput, ListProperty>()
            .ForMember(d => d.ListKey, opt => opt.MapFrom(src => src.SelectedItem.Key))
            .ForMember(d => d.ListValue, opt => opt.MapFrom(src => src.SelectedItem.Val));

        // A new LiveValue is rebuilt from the stored key and value; with no key stored nothing is
        // picked yet and SelectedItem stays null. Value and ItemsList are ignored, so the stored
        // pair sets only SelectedItem and the available items must come from somewhere other
        // than the property.
        CreateMap<ListProperty, LookupListInput>()
            .ForMember(d => d.SelectedItem, opt =>
            {
                opt.PreCondition(src => src.ListKey != null);
                opt.MapFrom(src => new LiveValue(src.ListKey, src.ListValue));
            })
            .ForMember(d => d.Value, opt => opt.Ignore())
            .ForMember(d => d.ItemsList, opt => opt.Ignore())
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        // Stores the chosen item the same way as the lookup list, as a ListKey and ListValue pair.
        CreateMap<SelectInput, SelectProperty>()
            .ForMember(d => d.ListKey, opt => opt.MapFrom(src => src.SelectedItem.Key))
            .ForMember(d => d.ListValue, opt => opt.MapFrom(src => src.SelectedItem.Val));

        // Rebuilds SelectedItem as the lookup list does. SelectInput has no ItemsList rule here,
        // so its own members are mapped by name.
        CreateMap<SelectProperty, SelectInput>()
            .ForMember(d => d.SelectedItem, opt =>
            {
                opt.PreCondition(src => src.ListKey != null);
                opt.MapFrom(src => new LiveValue(src.ListKey, src.ListValue));
            })
            .ForMember(d => d.Value, opt => opt.Ignore())
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        CreateMap<LogicalInput, LogicalProperty>();
        CreateMap<LogicalProperty, LogicalInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        // The explicit rules copy same-named QR settings. They behave just as name matching would.
        CreateMap<QrInput, QrProperty>()
            .ForMember(d => d.Height, opt => opt.MapFrom(src => src.Height))
            .ForMember(d => d.Width, opt => opt.MapFrom(src => src.Width))
            .ForMember(d => d.LogoMultimediaId, opt => opt.MapFrom(src => src.LogoMultimediaId))
            .ForMember(d => d.LogoText, opt => opt.MapFrom(src => src.LogoText))
            .ForMember(d => d.QrValidityPeriod, opt => opt.MapFrom(src => src.QrValidityPeriod))
            .ForMember(d => d.IsTwoStepQr, opt => opt.MapFrom(src => src.IsTwoStepQr));
        // Missing sizes fall back to 460. For example, a stored Height of null with Width 300
        // gives an input of 460 by 300.
        CreateMap<QrProperty, QrInput>()
            .ForMember(d => d.Height, opt => opt.MapFrom(src => src.Height ?? 460))
            .ForMember(d => d.Width, opt => opt.MapFrom(src => src.Width ?? 460))
            .ForMember(d => d.LogoMultimediaId, opt => opt.MapFrom(src => src.LogoMultimediaId))
            .ForMember(d => d.LogoText, opt => opt.MapFrom(src => src.LogoText))
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore())
            .ForMember(d => d.QrValidityPeriod, opt => opt.MapFrom(src => src.QrValidityPeriod))
            .ForMember(d => d.IsTwoStepQr, opt => opt.MapFrom(src => src.IsTwoStepQr));

        // Period fields are copied by name in both directions.
        CreateMap<PeriodInput, PeriodProperty>();
        CreateMap<PeriodProperty, PeriodInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());

        // Order fields are copied by name. Their reverse map below only adds the two ignored UI
        // state members.
        CreateMap<OrdersInput, OrdersProperty>();
        CreateMap<OrdersProperty, OrdersInput>()
            .ForMember(d => d.ShowInput, opt => opt.Ignore())
            .ForMember(d => d.IsInputComplete, opt => opt.Ignore());
    }
}
