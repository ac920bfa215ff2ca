/*
 * The utility bill as the communal_template JSON carries it between the server and the kiosk: the
 * utilities with their meters, the payer's details, the billing period and whether the chosen
 * utilities become payments of their own. The kiosk maps it to the bill it edits and back.
 */
using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.CommunalProperties.DTO
{
    public class CommunalTemplate
    {
        public List<CommunalUtilityTemplate> CommunalUtilities { get; set; }
        public List<PayerInfoTemplate> PayerInfos { get; set; }
        public bool NeedEnterPeriod { get; set; }
        public bool RequiredEnterPeriod { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public bool ConvertToClientServices { get; set; }
    }

    public class CommunalUtilityTemplate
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
        public List<CounterTemplate> Counters { get; set; }
        public Dictionary<string, string> PayerInfo { get; set; }
        public bool UtilityToPay { get; set; }
    }

    public class CounterTemplate
    {
        public int Id { get; set; }
        public CounterType CounterType { get; set; }
        public string Name { get; set; }
        public decimal PreviousIndicators { get; set; }
        public decimal CurrentIndicators { get; set; }
        public decimal? Tariff { get; set; }
        public decimal? PaySum { get; set; }
        public bool AllowPaySumEdit { get; set; }
    }

    public class PayerInfoTemplate
    {
        public string Uid { get; set; }
        public PayerInfoIcon Icon { get; set; }
        public string Value { get; set; }
    }
}
