/*
 * Editable copy of a SystemTaskSetting. The constructor copies all seven values from a setting,
 * and GetSystemTaskSetting builds a new setting from the current values. Assigning these
 * properties never changes the setting the copy was made from.
 */
using System;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.SystemEvent;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data
{
    public class SystemTaskSettingClass
    {
        public SystemTaskSettingClass()
        {

        }

        public SystemTaskSettingClass(SystemTaskSetting setting)
        {
            EventType = setting.EventType;
            EventStartType = setting.EventStartType;
            BeginTime = setting.BeginTime;
            EndTime = setting.EndTime;
            IsEnabled = setting.IsEnabled;
            Options = setting.Options;
            ExecutedInSpecifiedTimeInterval = setting.ExecutedInSpecifiedTimeInterval;
        }

        public SystemEventType EventType { get; set; }
        public SystemEventStartType EventStartType { get; set; }
        public double BeginTime { get; set; }
        public double EndTime { get; set; }
        public bool IsEnabled { get; set; }
        public string Options { get; set; }
        public bool ExecutedInSpecifiedTimeInterval { get; set; }

        public TimeSpan ToTimeSpan(int minutes)
        {
            // Uses only its argument and no instance state; 90 gives a span of 1 hour 30 minutes.
            return TimeSpan.FromMinutes(minutes);
        }


        public SystemTaskSetting GetSystemTaskSetting()
        {
            // Every call returns a new object, so edits made to this copy afterwards do not reach
            // a setting returned earlier.
            return new SystemTaskSetting
            {
                EventType = this.EventType,
                EventStartType = this.EventStartType,
                BeginTime = this.BeginTime,
                EndTime = this.EndTime,
                IsEnabled = this.IsEnabled,
                Options = this.Options,
                ExecutedInSpecifiedTimeInterval = this.ExecutedInSpecifiedTimeInterval
            };
        }
    }


}
