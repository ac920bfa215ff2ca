/*
 * A utility bill as the kiosk edits it: the utilities on the bill, the payer's details, the
 * billing period and how the chosen utilities are paid. It is mapped to and from the
 * communal_template JSON the server sends.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.Common.Communal
{
    public class CommunalInfo
    {
        public List<CommunalUtility> CommunalUtilities { get; set; } = new();

        public List<PayerInfo> PayerInfos { get; set; } = new();

        public bool NeedEnterPeriod { get; set; }

        public bool RequiredEnterPeriod { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        /// <summary>
        /// When set, each chosen utility is paid as a payment of its own.
        /// </summary>
        public bool ConvertToClientServices { get; set; }
    }
}
