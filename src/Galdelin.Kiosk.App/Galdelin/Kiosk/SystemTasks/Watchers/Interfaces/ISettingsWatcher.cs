/*
 * The settings watcher as other services resolve it: the start registers SettingsWatcher under
 * this interface beside its after-start task. No caller reads a member of it.
 */
namespace Galdelin.Kiosk.SystemTasks.Watchers.Interfaces;

public interface ISettingsWatcher
{
}
