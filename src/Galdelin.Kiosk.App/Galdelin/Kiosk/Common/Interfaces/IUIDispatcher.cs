/*
 * Runs work on the screen's thread once the screen has handed in its two invoke delegates.
 */
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Common.Interfaces
{
    public interface IUIDispatcher
    {
        void SetDispatcher(Func<Action, Task> invokeAction, Func<Func<Task>, Task> invokeFunc);

        Task InvokeAsync(Action workItem);

        Task InvokeAsync(Func<Task> workItem);
    }
}
