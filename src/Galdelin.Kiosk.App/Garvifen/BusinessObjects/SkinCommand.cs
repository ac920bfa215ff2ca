/*
 * Skin commands: Timer is 0, ServicesWindow is 1 and OtherWindow is 2.
 */
namespace Garvifen.BusinessObjects
{
    public enum SkinCommand
    {
        Timer = 0,

        ServicesWindow = 1,

        OtherWindow = 2
    }
}
