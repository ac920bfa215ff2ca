/*
 * Declares CardRestrictionsCheckMode with values Full, SkipCardBins and SkipAll. Full is 0 and
 * therefore the default.
 */
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Interfaces;

namespace Galdelin.Kiosk.Utilities;


public enum CardRestrictionsCheckMode
{
    Full,
    SkipCardBins,
    SkipAll
}
