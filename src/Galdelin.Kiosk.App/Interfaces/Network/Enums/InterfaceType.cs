/*
 * Kind of network link; Undefined is 0 and so it is the default value.
 */
namespace Interfaces.Network.Enums
{
    public enum InterfaceType
    {
        Undefined,
        Lan,
        Modem,
        Primary
    }
}
