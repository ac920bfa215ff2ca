/*
 * Maps network devices and interface wrappers into display DTOs. The base device map converts the
 * unicast IP to text, and interface wrappers become a name and priority pair.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Kiosk;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Interfaces.Network;

namespace Galdelin.Kiosk.App.Mapper
{
    public class NetworkDeviceProfile : Profile
    {
        public NetworkDeviceProfile()
        {
            // Include makes modem devices use this base map's member settings, so their UnicastIP
            // is also turned into a string.
            CreateMap<INetworkDevice, NetworkDeviceDto>()
                .Include<IModemNetworkDevice, NetworkDeviceDto>()
                .ForMember(o => o.UnicastIP, opt => opt.MapFrom(x => x.UnicastIP.ToString()));
            

            CreateMap<IModemNetworkDevice, NetworkDeviceDto>();

            CreateMap<INetworkInterfaceWrapper, NetworkDevicePriorityDTO>()
                .ForMember(o => o.Name, opt => opt.MapFrom(x => x.ToString()))
                .ForMember(o => o.Priority, opt => opt.MapFrom(x => x.Priority));
        }
    }
}
