/*
 * Reads and writes operator user records through short-lived EF Core contexts from the base
 * repository's factory. Each method creates, uses and disposes its own context, so no tracked
 * entities carry over between calls. Lookups and the count use no-tracking queries, while the list
 * replacement and the flag update load tracked entities so SaveChangesAsync can persist their
 * changes.
 */
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Others
{
    public class UsersRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
    {
        /// <summary>
        /// Returns null when no stored user's Login equals the given value.
        /// </summary>
        public async Task<User?> GetUserAsync(string login, CancellationToken cancellationToken)
        {
            await using KioskDbContext? context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            User? result = await context
                .Users
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Login == login, cancellationToken);

            return result;
        }

        public async Task<User?> GetUserByIdAsync(int userId, CancellationToken cancellationToken)
        {
            await using KioskDbContext? context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            User? result = await context
                .Users
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == userId, cancellationToken);

            return result;
        }

        /// <summary>
        /// Replaces the whole user table: all existing rows are loaded and marked for removal, the
        /// given users are added, and one SaveChangesAsync writes both; an empty list leaves the
        /// table empty.
        /// </summary>
        public async Task UpdateAsync(List<User> users, CancellationToken cancellationToken)
        {
            await using KioskDbContext? context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            List<User> entities = await context
                .Users
                .ToListAsync(cancellationToken);

            context.Users.RemoveRange(entities);

            context.Users.AddRange(users);

            await context.SaveChangesAsync(cancellationToken);
        }

        public async Task<int> GetCountAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext? context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            return await context
                .Users
                .AsNoTracking()
                .CountAsync(cancellationToken);
        }

        public async Task UpdateNeedToSendEncashmentCheckToEmailByUserId(int userId, 
            bool needToSendEncashmentCheckToEmail, CancellationToken cancellationToken = default)
        {
            await using KioskDbContext? context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Loaded with tracking, unlike the lookups above, so the flag change below is detected
            // on save.
            User? user = await context
                .Users
                .FirstOrDefaultAsync(x => x.Id == userId, cancellationToken);

            // An unknown id is ignored and nothing is saved.
            if (user != null)
            {
                user.NeedToSendEncashmentCheckToEmail = needToSendEncashmentCheckToEmail;

                await context.SaveChangesAsync(cancellationToken);
            }
        }
    }
}
