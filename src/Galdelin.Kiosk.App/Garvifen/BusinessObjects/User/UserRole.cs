/*
 * User roles; the sole member, Encash, is 1, so zero matches none.
 */
namespace Garvifen.BusinessObjects.User
{
    public enum UserRole
    {
        Encash = 1
    }
}
