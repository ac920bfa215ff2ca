/*
 * Declares how the database password is set, and how it is reset either by default or on a given
 * database.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Galdelin.Kiosk.Data.Repository.DbServices;

public interface IDbCryptoService
{
    void ResetDbPassword();

    void ResetDbPassword(DatabaseFacade db);

    void SetDbPassword(string password, string connectionString);
}
