/*
 * Keeps track of which service group, button and page the kiosk screen shows, and sends a change
 * signal through `_updates` after each navigation step. Drilling into a button saves the previous
 * button and page on a stack, so `PreviousPage` can step back the same way. When the button
 * becomes null, the statistic variables are cleared. `AsObservable` passes a signal on only when
 * the group offset, group, button and page combination actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.Statistic;

namespace Galdelin.Kiosk.Processing.ClientServices;

internal class ClientServicesDisplayContext : IClientServicesDisplayContext
{
    private readonly ClientServicesContext _servicesContext;
    private readonly IStatisticAccounter _statisticAccounter;
    /// <summary>
    /// Backing field for `ButtonId`; its setter clears all statistic variables whenever the button
    /// is set to null.
    /// </summary>
    private int? _buttonId;
    /// <summary>
    /// Starts with a value, so a new subscriber gets the current state at once instead of waiting
    /// for the next navigation.
    /// </summary>
    private readonly BehaviorSubject<Unit> _updates = new(Unit.Default);
    /// <summary>
    /// Holds the button and page to return to, newest on top; it is emptied whenever navigation
    /// goes back to the group root.
    /// </summary>
    private readonly Stack<(int? buttonId, int page)> _buttonHistory = new();
    /// <summary>
    /// True while groups remain past the visible window, e.g. offset 0, 10 shown, 25 groups gives
    /// 10 &lt; 25.
    /// </summary>
    private bool NeedGroupOffset => GroupOffset + DisplayGroupCount < GroupCount;
    public int DisplayGroupCount { get; set; } = 10;
    public int? GroupId { get; private set; }

    public int? ButtonId
    {
        get => _buttonId;
        private set
        {
            _buttonId = value;

            if (_buttonId == null)
            {
                _statisticAccounter.ClearVariables();
            }
        }
    }

    public int Page { get; private set; }
    public int GroupPage { get; private set; }
    public int GroupOffset { get; private set; }
    public int GroupCount { get; set; }
    public int ServiceCount { get; set; }
    /// <summary>
    /// Pages hold 25 services: with 30 services, page 0 gives 25 &lt; 30 so next is allowed, and
    /// page 1 gives 50 &lt; 30 so it is not.
    /// </summary>
    public bool CanNext => (Page + 1) * 25 < ServiceCount;
    public bool SkipCardBinsCheck { get; set; }

    public ClientServicesDisplayContext(ClientServicesContext servicesContext,
        IStatisticAccounter statisticAccounter)
    {
        _servicesContext = servicesContext;
        _statisticAccounter = statisticAccounter;
    }

    public void ChangeButtonId(int? buttonId)
    {
        if (buttonId != null)
        {
            // The current position is saved before the move, so `PreviousPage` can return to the
            // page the user left.
            _buttonHistory.Push((ButtonId, Page));
        }
        else
        {
            _buttonHistory.Clear();
        }

        ButtonId = buttonId;
        Page = 0;
        _updates.OnNext(Unit.Default);
    }

    public void ChangeGroupId(int? groupId)
    {
        // A group id of 0 shifts the group window first and is still stored as `GroupId`
        // afterwards.
        if (groupId == 0)
        {
            MoveGroupOffset();
        }

        GroupId = groupId;
        // Setting the button to null clears all statistic variables here, which is why the group
        // variable is added only after this.
        ButtonId = null;
        Page = 0;
        _buttonHistory.Clear();

        _statisticAccounter.AddVariable("ServiceSourceStatisticGroupId", groupId);
        _statisticAccounter.RemoveVariable("ServiceSourceStatisticButtonId");

        _updates.OnNext(Unit.Default);
    }

    public void NextPage()
    {
        if (!CanNext)
        {
            return;
        }

        Page++;
        _updates.OnNext(Unit.Default);
    }

    public void PreviousPage()
    {
        if (Page == 0 && ButtonId != null)
        {
            // On the first page inside a button, go back to the saved button and page; with no
            // history, leave the button.
            if (_buttonHistory.Count > 0)
            {
                (ButtonId, Page) = _buttonHistory.Pop();
            }
            else
            {
                ButtonId = null;
            }

            // Back at the group root, the button's setter has cleared all statistic variables;
            // the group stays shown, so its variable is added again, as ChangeGroupId does.
            if (ButtonId == null)
            {
                _statisticAccounter.AddVariable("ServiceSourceStatisticGroupId", GroupId);
            }
        }
        else if (Page == 0)
        {
            // `Reset` sends its own update, so returning here avoids a second signal.
            Reset();
            return;
        }
        else
        {
            Page--;
        }


        _updates.OnNext(Unit.Default);
    }

    public void Reset()
    {
        Page = 0;
        ButtonId = null;
        GroupId = null;
        GroupOffset = 0;

        SkipCardBinsCheck = false;
        _buttonHistory.Clear();
        _statisticAccounter.ClearVariables();

        _updates.OnNext(Unit.Default);
    }

    public void UpdateState()
    {
        _updates.OnNext(Unit.Default);
    }

    /// <summary>
    /// The key is the group offset, group, button and page joined in a string, so `UpdateState` with
    /// an unchanged position emits nothing.
    /// </summary>
    public IObservable<IClientServicesDisplayContext?> AsObservable()
        => _updates
            .Select(_ => (ClientServicesDisplayContext?)this)
            .DistinctUntilChanged(context => $"{context?.GroupOffset}|{context?.GroupId}|{context?.ButtonId}|{context?.Page}");

    public void Dispose()
    {
        _updates?.Dispose();
    }

    private void MoveGroupOffset()
    {
        if (NeedGroupOffset)
        {
            // Moves by one less than the window size, so 10 shown goes 0, 9, 18 and wraps back to
            // 0 once the last window is reached.
            GroupOffset += DisplayGroupCount - 1;
        }
        else
        {
            GroupOffset = 0;
        }
    }
}
