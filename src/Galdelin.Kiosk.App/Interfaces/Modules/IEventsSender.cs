/*
 * A hosted service that sends events to the server and can be forced to send now.
 */
using Microsoft.Extensions.Hosting;

namespace Interfaces.Modules
{
    public interface IEventsSender : IHostedService
    {
        void ForceSendEventsToServer();
    }
}
