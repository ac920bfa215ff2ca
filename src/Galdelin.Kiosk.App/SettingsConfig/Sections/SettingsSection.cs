/*
 * Base of the settings sections that the first commit uses but did not hold (Network, Printers,
 * SystemEvent, ImageCache, Logger, Device). Like the other sections, a setter stores a new value and
 * raises PropertyChanged only when it differs from the stored one, so bound views see real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SettingsConfig.Sections
{
    [Serializable]
    public abstract class SettingsSection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
