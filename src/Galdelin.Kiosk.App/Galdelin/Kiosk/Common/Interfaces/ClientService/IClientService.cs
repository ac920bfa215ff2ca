/*
 * Read-only view of a catalogue service as shown on kiosk screens: names and images, search keys,
 * ordering priorities, grouping, buttons and accepted payment methods. Only InTechnicalBrake and
 * IsNew are settable, so other members stay fixed for an instance through this interface.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IClientService
{
    int Id { get; }
    int MinServId { get; }
    string Name { get; }
    string DefaultName { get; }
    string ImageUrl { get; }
    string TopImageUrl { get; }
    string TopImageDisabledUrl { get; }
    string IconForServiceInGroupUrl { get; }
    string IconForServiceInGroupDisabledUrl { get; }
    string EntryPage { get; }

    string SearchKeys { get; }
    bool IsActive { get; }
    bool? InTechnicalBrake { get; set; }

    int? GroupPriority { get; }

    int? MainPriority { get; }

    int? NewPriority { get; }

    Position Position { get; }
    int ServiceGroupId { get; }
    int? Importance { get; }

    int PaymentsCount { get; }
    bool IsButton { get; }
    bool IsFreeCommission { get; }
    bool IsNew { get; set; }

    List<ServiceGroup> Groups { get; }
    List<Button> Buttons { get; }
    /// <summary>
    /// A HashSet, so each payment method id appears once and membership checks are direct.
    /// </summary>
    HashSet<int> PayMethods { get; }
}
