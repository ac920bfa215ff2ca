/*
 * Lists the conditions a code-analysis marker can say an asserted parameter meets: true, false,
 * null or not null.
 */
namespace Galdelin.Kiosk.App.Properties
{
  /// <summary>
  /// Explicit values 0 to 3 keep each member's number fixed even if members are reordered.
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to <see langword="true"/>
    /// </summary>
    IS_TRUE = 0,
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to <see langword="false"/>
    /// </summary>
    IS_FALSE = 1,
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to <see langword="null"/> value
    /// </summary>
    IS_NULL = 2,
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to not <see langword="null"/> value
    /// </summary>
    IS_NOT_NULL = 3,
  }
}
