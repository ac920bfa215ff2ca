/*
 * Response payload from validation: the payment variables proxy plus the page properties returned
 * with it.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

public class ValidationResponseData : IResponseData
{
    public IPaymentVariablesProxy Variables { get; set; }
    public IEnumerable<Property> Properties { get; set; }
}
