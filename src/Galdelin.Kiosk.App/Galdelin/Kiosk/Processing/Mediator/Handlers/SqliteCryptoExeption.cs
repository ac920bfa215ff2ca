/*
 * A failure of the database's encryption (its password or its encrypted tables); the certificate
 * handlers recreate the database when they catch it.
 */
namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class SqliteCryptoExeption : Exception
{
    public SqliteCryptoExeption(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}
