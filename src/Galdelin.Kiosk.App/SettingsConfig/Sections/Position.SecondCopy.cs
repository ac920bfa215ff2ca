/*
 * Defines Position in the SettingsConfig.Sections namespace.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Extentions;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.DependencyInjection;
using Galdelin.Kiosk.Consts;
using Galdelin.Kiosk.Data.BusinessObjects.Helpers;
using System.Reflection.PortableExecutable;

namespace SettingsConfig.Sections
{
    public enum Position
    {
        /// <summary>
        /// With no explicit values, Left=0, Top=1, Right=2 and Bottom=3, so reordering these
        /// changes each side's underlying integer.
        /// </summary>
        Left, Top, Right, Bottom
    }

}
