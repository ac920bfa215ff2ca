/*
 * Flags describing how a method uses a collection argument.
 */
namespace Galdelin.Kiosk.App.Properties
{
  /// <summary>
  /// Specify how collection parameter _is used _when calling methods on collections
  /// </summary>
  [Flags]
  public enum CollectionAccessType
  {
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// Equals ModifyExistingContent (2) combined with bit 4, which has no named member of its own.
    /// </summary>
    UpdatedContent = 6
    // ^ from a data flow perspective, a collection is both read and modified in this case;
    // e.g. Add() methods
  }
}
