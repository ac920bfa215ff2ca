/*
 * Validation outcomes; Completed is zero, so an unset status reads as Completed.
 */
namespace Garvifen.BusinessObjects.Validation
{
    public enum ValidationStatus
    {
        Completed,
        Failed,
        Error,

        // Other names the callers use for the members above.
        Success = Completed
    }
}
