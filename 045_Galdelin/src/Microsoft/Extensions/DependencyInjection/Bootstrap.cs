/*
 * Declares an empty static Bootstrap class in the Microsoft.Extensions.DependencyInjection
 * namespace; it has no members and registers no services.
 */
using Galdelin.Kiosk.Data.Repository.Certificates;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Certificates;
using Galdelin.Kiosk.Processing.Certificates;
using Interfaces.Certificates;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.Processing.Certificates.HostedServices;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
    }
}
