/*
 * HasDbPassword lets callers check for a database password before calling GetDbPassword.
 */
namespace Galdelin.Kiosk.Interfaces.Certificates
{
    public interface IDbCryptoProvider
    {
        bool HasDbPassword { get; }

        string GetDbPassword();
    }
}
