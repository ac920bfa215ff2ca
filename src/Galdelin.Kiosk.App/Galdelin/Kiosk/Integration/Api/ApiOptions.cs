/*
 * Binds the back-end's single fallback Host and its list of extra Hosts.
 */
namespace Galdelin.Kiosk.Integration.Api
{
    using System;
    using System.Collections.Generic;

    public class ApiOptions
    {
        public Uri Host { get; set; }
        public List<Uri> Hosts { get; set; }
    }
}
