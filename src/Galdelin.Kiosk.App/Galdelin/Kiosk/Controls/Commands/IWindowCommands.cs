/*
 * The commands of the kiosk's common buttons (back, main menu, offer, leave the service), each made
 * for the component that shows the button, so that the component renders again after it runs.
 */
namespace Galdelin.Kiosk.Controls.Commands;

public interface IWindowCommands
{
    IButtonCommand Create(object receiver, Func<Task> execute, Func<bool> canExecute = null);

    IButtonCommand BackCommandCreate(object receiver);

    IButtonCommand HomeCommandCreate(object receiver);

    IButtonCommand OfferCommandCreate(object receiver);

    IButtonCommand ReturnFromServiceCommandCreate(object receiver);

    /// <summary>Marks the client's phone confirmation as used on the server, then goes back.</summary>
    Task BackCommandUpdateCnsAndBackCommand();
}
