/*
 * Tracks the active skin, its CSS classes and the available skins by name, and switches skins
 * asynchronously.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.Skins.Event;

namespace Interfaces.Skins
{
    public interface ISkinManager : INotifyPropertyChanged, IAsyncDisposable
    {
        ISkin ActiveSkin { get; }
        string SkinCssClasses { get; }
        ConcurrentDictionary<string, ISkin> AvailableSkins { get; }

        /// <summary>
        /// Handlers return a Task, so invoking the multicast delegate directly yields only the last
        /// handler's Task; awaiting every handler needs GetInvocationList.
        /// </summary>
        event Func<SkinChangedEventArgs, Task> SkinChanged;

        Task<bool> ChangeAndSaveSkinAsync(string skinName);
    }
}
