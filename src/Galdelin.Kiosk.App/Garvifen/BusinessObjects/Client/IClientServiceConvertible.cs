/*
 * Read-only view of a client service chosen for payment: id, amount, visible and hidden property
 * strings, an edit lock, variables, commission overrides and PayId. The second interface extends
 * it with communal-service details.
 */
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Client
{
    public interface IClientServiceConvertible
    {
        int ServiceId { get; }
        decimal? PayAmount { get; }
        string PropsStr { get; }
        string PropsStrHidden { get; }
        bool ProhibitEditingOnMultipleServicesPage { get; }
        IList<Garvifen.BusinessObjects.Variable> Variables { get; }
        IList<Commission> CommissionsOverride { get; }
        long PayId { get; }
    }
}

namespace Galdelin.Kiosk.Data.BusinessObjects
{
    /// <summary>
    /// Adds settable icon, account number, name and flags, and sits in a different namespace from
    /// its base interface.
    /// </summary>
    public interface IComunalClientServiceConvertible: Garvifen.BusinessObjects.Client.IClientServiceConvertible
    {
        ServiceTypeIcon ServiceType { get; set;}
        bool IsRest { get; set; }
        string PersonalAccountNumber { get; set; }
        string ServiceName { get; set; }
        bool IsFixedPrice { get; set; }
    }
}
