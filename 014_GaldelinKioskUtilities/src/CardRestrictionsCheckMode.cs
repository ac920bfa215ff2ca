/*
 * Declares CardRestrictionsCheckMode with values Full, SkipCardBins and SkipAll. Full is 0 and
 * therefore the default.
 */
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.BusinessObjects.Models.API.Inputs.V2;
using Galdelin.Kiosk.Data.BusinessObjects.Models.Context;
using Galdelin.Kiosk.Data.BusinessObjects.Models.Payments;
using Galdelin.Kiosk.Interfaces;
using Galdelin.Kiosk.Modules.SettingsConfig.Models;

namespace Galdelin.Kiosk.Utilities;


public enum CardRestrictionsCheckMode
{
    Full,
    SkipCardBins,
    SkipAll
}
