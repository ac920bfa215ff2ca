/*
 * Publishes a single TimeChanged event whose handlers receive no payload beyond the sender.
 */
namespace Galdelin.Kiosk.Interfaces.DBus.Notifiers;

public interface ITimeChangeNotifier
{
    event EventHandler TimeChanged;
}
