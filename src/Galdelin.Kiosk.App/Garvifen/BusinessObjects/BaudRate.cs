/*
 * Serial baud rates whose numeric value equals the rate itself, so a cast to int gives bits per
 * second, e.g. (int)BaudRate.Boud_9600 is 9600.
 */
using System.Diagnostics.CodeAnalysis;

namespace Garvifen.BusinessObjects
{
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Int",
        Justification = "Underlying type int is determined by Win API")]
    public enum BaudRate
    {
        /// <summary>
        /// There is no member for 0, so default(BaudRate) is not a named rate.
        /// </summary>
        Boud_75 = 75,
        Boud_110 = 110,
        Boud_134 = 134,
        Boud_150 = 150,
        Boud_300 = 300,
        Boud_1200 = 1200,
        Boud_1800 = 1800,
        Boud_2400 = 2400,
        Boud_4800 = 4800,
        Boud_7200 = 7200,
        Boud_9600 = 9600,
        Boud_14400 = 14400,
        Boud_19200 = 19200,
        Boud_38400 = 38400,
        Boud_57600 = 57600,
        Boud_115200 = 115200,
        Boud_128000 = 128000,
    }
}
