/*
 * One utility on a bill: the provider's service, the payer's account, debt and amount to pay,
 * meter readings and the provider's message, plus the kiosk's choice whether to pay it. It can
 * be turned into a payment of its own.
 */
using System.Collections.Generic;
using System.Linq;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.BusinessObjects;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.Common.Communal
{
    public class CommunalUtility : IComunalClientServiceConvertible
    {
        public int ServiceId { get; set; }

        public string ServiceName { get; set; }

        public ServiceTypeIcon ServiceType { get; set; }

        public string PersonalAccountNumber { get; set; }

        public decimal Debt { get; set; }

        public decimal? PayAmount { get; set; }

        public bool PayAmountRequired { get; set; }

        public bool NeedEnterSum { get; set; }

        public bool SelectionAllowed { get; set; }

        public bool IsFixedPrice { get; set; }

        public bool IsRest { get; set; }

        public bool AlwaysSend { get; set; }

        public string Message { get; set; }

        public string HeaderText { get; set; }

        public List<Counter> Counters { get; set; }

        public Dictionary<string, string> PayerInfo { get; set; }

        public string PropsStr { get; set; }

        public string PropsStrHidden { get; set; }

        public bool ProhibitEditingOnMultipleServicesPage { get; set; }

        public IList<Variable> Variables { get; set; } = new List<Variable>();

        public IList<Commission> CommissionsOverride { get; set; }

        public long PayId { get; set; }

        /// <summary>
        /// Chosen for payment on the bill page.
        /// </summary>
        public bool UtilityToPay { get; set; }

        /// <summary>
        /// The payment made from this utility's service.
        /// </summary>
        public IClienveldeNix UtilityService { get; set; }

        /// <summary>
        /// Set on the row that stands for a payment moved onto the bill.
        /// </summary>
        public IClienveldeNix Service { get; set; }

        public bool IsService => Service != null;

        /// <summary>
        /// True with no meters, or once one of them has a reading entered.
        /// </summary>
        public bool CountersIsEntered => Counters == null || Counters.Count == 0 || Counters.Any(x => x.IsEntered);
    }
}
