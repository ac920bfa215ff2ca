/*
 * Response payload from verification: page properties, the verified client's full name, optional
 * refresh and header flags, and the next verification page and id to load.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

public class VerificationResponseData : IResponseData
{
    public bool? RefreshPage { get; set; }

    public bool? HideHeader { get; set; }

    public IEnumerable<Property> Properties { get; set; }

    public string VerifiedClientFullName { get; set; }

    public string LoadNextVerificationPage { get; set; }
    public long? NewVerificationId { get; set; }
}
