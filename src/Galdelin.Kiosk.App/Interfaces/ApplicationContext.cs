/*
 * Records when the screen was last touched and notifies subscribers, updating TouchTime before
 * ScreenTouched is raised.
 */
using System;

namespace Interfaces
{
    public class ApplicationContext
    {
        public event EventHandler ScreenTouched;
        public void OnScreenTouched()
        {
            TouchTime = DateTime.Now;
            // Handlers receive null rather than EventArgs.Empty as their arguments.
            ScreenTouched?.Invoke(this, null);
        }

        public DateTime TouchTime { get; private set; }
    }
}
