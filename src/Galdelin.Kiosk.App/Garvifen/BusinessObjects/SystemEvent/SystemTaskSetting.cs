/*
 * Carries the settings of one scheduled system task in a mutable struct, so every assignment
 * copies all fields. ToTimeSpan reads no field: an argument of 90 gives one hour thirty minutes.
 */
using System;

namespace Garvifen.BusinessObjects.SystemEvent
{
    public struct SystemTaskSetting
    {
        public SystemEventType EventType { get; set; }

        public SystemEventStartType EventStartType { get; set; }

        public double BeginTime { get; set; }

        public double EndTime { get; set; }

        public bool IsEnabled { get; set; }

        public string Options { get; set; }

        public bool ExecutedInSpecifiedTimeInterval { get; set; }

        public TimeSpan ToTimeSpan(int minutes)
        {
            return TimeSpan.FromMinutes(minutes);

        }
    }



}
