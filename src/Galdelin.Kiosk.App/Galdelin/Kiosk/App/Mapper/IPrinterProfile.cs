/*
 * Builds a PrinterDeviceDto from a printer and from its info, state and events interfaces.
 */
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.App.ViewModels.Base.Buttons;
using Interfaces.Printers;
using AutoMapper;

namespace Galdelin.Kiosk.App.Mapper;

public class IPrinterProfile : Profile
{
    public IPrinterProfile()
    {
        // The test and bill re-init buttons always get a new ButtonProps instead of a value from
        // the printer.
        CreateMap<IPrinter, PrinterDeviceDto>()
            .ForMember(dest => dest.TestButton, opt => opt.MapFrom(src => new ButtonProps()))
            .ForMember(dest => dest.ReInitBillButton, opt => opt.MapFrom(src => new ButtonProps()));

        // These maps use only the same-name convention, so each interface fills just the members
        // it shares with the DTO.
        CreateMap<IPrinterInfo, PrinterDeviceDto>();
        CreateMap<IPrinterState, PrinterDeviceDto>();
        CreateMap<IPrinterEvents, PrinterDeviceDto>();
    }
}
