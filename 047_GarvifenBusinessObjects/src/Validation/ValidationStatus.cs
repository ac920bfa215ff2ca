/*
 * Validation outcomes; Completed is zero, so an unset status reads as Completed.
 */
namespace Garvifen.BusinessObjects.Validation
{
    public enum ValidationStatus
    {
        Completed,
        Failed,
        Error
    }
}
