/*
 * Rating kinds 1 and 2. The second name begins with a Cyrillic letter.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum RatingType
{
    TerminalPerformance = 1,
    СleanlinessOfTerminal
}
