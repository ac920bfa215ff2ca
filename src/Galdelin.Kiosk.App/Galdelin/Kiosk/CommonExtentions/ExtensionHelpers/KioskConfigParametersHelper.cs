/*
 * Builds a configuration key by joining the device type name and then the parameter name with no
 * separator; both overloads give the same key whichever enum is the receiver.
 */
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.DB.Enums;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers
{
    public static class KioskConfigParametersHelper
    {
        public static string GetConfigParameter(this KioskConfigParameters configParameter,DeviceType deviceType)
        {
            return $"{deviceType}{configParameter}";
        }

        public static string GetConfigParameter(this DeviceType deviceType, KioskConfigParameters configParameter)
        {
            return $"{deviceType}{configParameter}";
        }
    }
}
