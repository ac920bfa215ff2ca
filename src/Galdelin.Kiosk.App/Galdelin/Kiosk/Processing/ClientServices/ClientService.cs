/*
 * Client-side model of a payable service: a flat bag of settable properties that SearchContext
 * fills through AutoMapper from the data-layer Service. Name and DefaultName share one backing
 * field, so setting either one replaces the same raw text. Name returns that text after
 * localization by NameLanguageId, while DefaultName returns it unchanged. The collection
 * properties start as empty instances, so an object built without them still has collections to
 * read.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.UI;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Processing.ClientServices
{
    [DebuggerDisplay("{Id}: {Name}")]
    public class ClientService : IClientService
    {
        private string _name;

        public int Id { get; set; }

        /// <summary>
        /// Always equal to Id. It has no separate value.
        /// </summary>
        public int MinServId => Id;

        public int? ParentButtonId { get; init; }

        public string Name
        {
            // Localized on every read, using the stored NameLanguageId.
            get => NameLocalizer.Localize(_name, NameLanguageId);
            set => _name = value;
        }

        public string DefaultName
        {
            get => _name;
            set => _name = value;
        }

        public int? NameLanguageId { get; set; }

        public string ImageUrl { get; set; }
        public string TopImageUrl { get; set; }
        public string TopImageDisabledUrl { get; set; }
        public string IconForServiceInGroupUrl { get; set; }
        public string IconForServiceInGroupDisabledUrl { get; set; }
        public string EntryPage { get; set; }
        public string SearchKeys { get; set; }
        public bool IsActive { get; set; }
        public int? GroupPriority { get; set; }
        public Position Position { get; set; }
        public int? MainPriority { get; set; }
        public int? NewPriority { get; set; }
        public bool? InTechnicalBrake { get; set; }
        public List<ServiceGroup> Groups { get; set; } = new List<ServiceGroup>();
        public List<Button> Buttons { get; set; } = new List<Button>();
        public int ServiceGroupId { get; set; }
        public int? Importance { get; set; }
        public int PaymentsCount { get; set; }
        /// <summary>
        /// Fixed at false for every service.
        /// </summary>
        public bool IsButton => false;
        public HashSet<int> PayMethods { get; set; } = new HashSet<int>();
        public bool IsFreeCommission { get; set; }
        public bool IsNew { get; set; }
        public bool? IsExcludedFromCart { get; set; }
    }
}
