/*
 * A background service, started and stopped by the host, that sends to-dos to the server and can
 * be told to send at once.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace Interfaces.KioskToDo
{
    public interface IToDoSender : IInitializable, IHostedService
    {
        Task ForceSendToDosToServerAsync(CancellationToken token = default);
    }
}
