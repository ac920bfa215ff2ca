/*
 * Tracks which group or button and which page of services is displayed. ChangeGroupId,
 * ChangeButtonId, NextPage, PreviousPage and Reset move that state, and AsObservable lets
 * subscribers watch the context itself.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IClientServicesDisplayContext
{
    int? GroupId { get; }
    int? ButtonId { get; }
    int Page { get; }
    int GroupOffset { get; }
    int ServiceCount { get; set; }
    bool CanNext { get; }
    bool SkipCardBinsCheck { get; set; }

    void ChangeButtonId(int? buttonId);

    void ChangeGroupId(int? groupId);

    void NextPage();

    void PreviousPage();

    void Reset();
    IObservable<IClientServicesDisplayContext> AsObservable();

    void UpdateState();
}
