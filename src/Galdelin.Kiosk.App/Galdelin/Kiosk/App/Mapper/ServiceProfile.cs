/*
 * Maps client services to service DTOs, matching members by name under AutoMapper defaults.
 */
using AutoMapper;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.Mapper
{
    public class ServiceProfile : Profile
    {
        public ServiceProfile()
        {
            CreateMap<IClientService, ServiceDto>();
        }
    }
}
