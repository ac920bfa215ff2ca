/*
 * Request that returns a bool and carries either a client payment or a next-page callback, with
 * both left null when the parameterless constructor is used.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using MediatR;

namespace Galdelin.Kiosk.App.MediatR.Commands;

public class LoadPaymentMethodSelectionIfNeeded : IRequest<bool>
{
    public IClienveldeNix? Payment { get; init; }
    public Func<Task>? PageNextAction { get; init; }

    public LoadPaymentMethodSelectionIfNeeded()
    {
    }

    public LoadPaymentMethodSelectionIfNeeded(IClienveldeNix payment)
    {
        this.Payment = payment;
    }
    
    public LoadPaymentMethodSelectionIfNeeded(Func<Task>? pageNextAction)
    {
        this.PageNextAction = pageNextAction;
    }
}
