/*
 * Maps a BaseInput onto another BaseInput, copying its mask, cue text, display pattern, pattern
 * token, mask character and length settings.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using AutoMapper;

namespace Galdelin.Kiosk.App.Mapper;

public class InputsProfile : Profile
{
    public InputsProfile()
    {
        // Only the members named here are set through explicit rules, and any other members fall
        // back to AutoMapper's same-name convention.
        CreateMap<BaseInput, BaseInput>()
            .ForMember(dest => dest.ProcessMask, opt => opt.MapFrom(src => src.ProcessMask))

            .ForMember(dest => dest.CompleteMask, opt => opt.MapFrom(src => src.CompleteMask))
            .ForMember(dest => dest.FullMask, opt => opt.MapFrom(src => src.FullMask))
            .ForMember(dest => dest.CueText, opt => opt.MapFrom(src => src.CueText))
            .ForMember(dest => dest.DisplayPattern, opt => opt.MapFrom(src => src.DisplayPattern))
            .ForMember(dest => dest.PatternToken, opt => opt.MapFrom(src => src.PatternToken))
            .ForMember(dest => dest.MaskChar, opt => opt.MapFrom(src => src.MaskChar))
            .ForMember(dest => dest.MaxChars, opt => opt.MapFrom(src => src.MaxChars))
            .ForMember(dest => dest.DigitCount, opt => opt.MapFrom(src => src.DigitCount))
            ;
    }
}
