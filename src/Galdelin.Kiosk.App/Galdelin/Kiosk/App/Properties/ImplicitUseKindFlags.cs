/*
 * Bit flags for the implicit uses analysis should assume: access, assignment, and instantiation
 * with or without a fixed constructor signature.
 */
namespace Galdelin.Kiosk.App.Properties
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Combines 1, 2 and 4 into 7 and leaves out 8; C# allows a member to reference members
    /// declared after it.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    /// <summary>
    /// Only entity marked with attribute considered used
    /// </summary>
    Access = 1,

    /// <summary>
    /// Indicates implicit assignment to a member
    /// </summary>
    Assign = 2,

    /// <summary>
    /// Indicates implicit instantiation of a type with fixed constructor signature.
    /// That means any unused constructor parameters won't be reported _as unused arguments
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,

    /// <summary>
    /// Indicates implicit instantiation of a type
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }
}
