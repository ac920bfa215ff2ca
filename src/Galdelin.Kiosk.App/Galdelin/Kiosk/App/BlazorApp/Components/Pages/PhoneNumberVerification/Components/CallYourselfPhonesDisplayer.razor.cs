/*
 * Reads a kiosk property holding a JSON list of phone numbers with operator icons and exposes it
 * for the markup, which renders one row per entry. The parsed list is kept in a static field, so
 * it is read once and shared by every instance of the component.
 */
using System;
using System.Collections.Generic;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.MobilleOperatorLogo;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components
{
    public partial class CallYourselfPhonesDisplayer : BaseComponent
    {
        /// <summary>
        /// Simple Dto to pass data to the ui
        /// </summary>
        public class PhoneToDispaly
        {            
            public OperatorIcon Icon { get; set; }
            public string Phone { get; set; }            
        }

        /// <summary>
        /// Static, so every instance shares one cached list; later changes to the property are not
        /// seen once it is set.
        /// </summary>
        private static IList<PhoneToDispaly> _phonesToDispaly;

        [Inject] public ILogger<CallYourselfPhonesDisplayer> Logger { get; set; }
        [Inject] public IMediator Mediator { get; set; }
        [Inject] public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        public IList<PhoneToDispaly> PhonesToDispaly
        {
            get
            {
                if (_phonesToDispaly != null)
                    return _phonesToDispaly;

                string phonesAsString = KioskPropertyProvider.GetString(
                    KioskPropertyKeys.FindCodeedNumberPhones, "");

                // An empty property caches an empty list, so the property is not read again.
                if (String.IsNullOrEmpty(phonesAsString))
                {
                    _phonesToDispaly = new List<PhoneToDispaly>();
                    return _phonesToDispaly;
                }

                try
                {
                    // Expects a JSON array of objects with Icon and Phone fields.
                    _phonesToDispaly = JsonConvert.DeserializeObject<List<PhoneToDispaly>>(phonesAsString);
                }                
                catch (Exception ex)
                {
                    // The field stays null here, so the next access reads and parses the property
                    // again.
                    Logger.Error(ex);
                }

                // Covers a parse failure and a JSON null; this empty list is not cached.
                return _phonesToDispaly ?? new List<PhoneToDispaly>();
            }
        }
    }
}
