/*
 * DotNetify filter for view models that carry TimeoutableAttribute. On a view model request it
 * wraps the instance, attaches it to the shared timeout context, and then continues the filter
 * chain.
 */
using Galdelin.Kiosk.Controls;
using DotNetify;

namespace Galdelin.Kiosk.App.Infrastructure.Timeout;

public class TimeoutVMFilter : IVMFilter<TimeoutableAttribute>
{
    private readonly ITimeoutContext _timeoutContext;

    public TimeoutVMFilter(ITimeoutContext timeoutContext)
    {
        _timeoutContext = timeoutContext;
    }

    public Task? Invoke(TimeoutableAttribute attribute, VMContext context, NextFilterDelegate? next)
    {
        // Other hub call types pass through without creating or attaching a wrapper.
        if (context.HubContext.CallType == "Request_VM")
        {
            var wrapper = new TimeoutableWrapper(attribute, context.Instance);

            wrapper.Attach(_timeoutContext);
        }

        // Returns null when there is no next filter.
        return next?.Invoke(context);
    }
}
