using Galdelin.Kiosk.App.Properties;

namespace Galdelin.Kiosk.App.Properties;

/// <summary>
/// Specify what is considered _to_ be used _implicitly when marked
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
    /// <summary>
    /// Default behavior, same as Itself.
    /// </summary>
    Default = Itself,

    /// <summary>
    /// Indicates that the symbol itself is used implicitly.
    /// </summary>
    Itself = 1,

    /// <summary>
    /// Members of entity marked with attribute are considered _used
    /// </summary>
    Members = 2,

    /// <summary>
    /// Inherited entities are considered _used
    /// </summary>
    WithInheritors = 4,

    /// <summary>
    /// Entity marked with attribute and all its members considered _used
    /// </summary>
    WithMembers = Itself | Members,
}
