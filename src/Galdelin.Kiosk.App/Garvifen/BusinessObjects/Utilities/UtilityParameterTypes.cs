/*
 * Kinds of utility parameter value: Default (zero), Text or Number.
 */
namespace Garvifen.BusinessObjects.Utilities
{
    public enum UtilityParameterTypes
    {
        Default,
        Text,
        Number
    }
}
