/*
 * One row of UISettings.TransitionTable: when the main window moves to CurrentPosition, the side
 * the ad player's window moves to (TransitionPosition).
 */
namespace SettingsConfig.Sections
{
    public class Location
    {
        public Location(Position secondMonitor, Position mainMonitor)
        {
            TransitionPosition = secondMonitor;
            CurrentPosition = mainMonitor;
        }

        public Position CurrentPosition { get; }
        public Position TransitionPosition { get; }
    }
}
