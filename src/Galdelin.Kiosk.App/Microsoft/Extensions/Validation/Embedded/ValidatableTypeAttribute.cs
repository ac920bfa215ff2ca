namespace Microsoft.Extensions.Validation.Embedded;

/// <summary>
/// Indicates that a type is surfaced for validation.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class ValidatableTypeAttribute : Attribute
{
}
