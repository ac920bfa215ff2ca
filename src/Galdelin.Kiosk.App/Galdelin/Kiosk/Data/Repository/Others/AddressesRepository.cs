/*
 * Reads and writes the stored service endpoint addresses, offering a count, a lookup by type and
 * two ways to write. The lookup returns untracked rows whose Uri has been passed through
 * UrFormatlHelper.NormalizeBaseUri, so callers get the normalized form while the stored value
 * stays unchanged.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Others
{
    public class AddressesRepository : BaseRepository, global::Interfaces.DB.IDBServerAddressManager
    {
        public AddressesRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {
        }

        public async Task<int> GetCountAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Addresses.AsNoTracking().CountAsync(cancellationToken);
        }

        public async Task<List<Address>> GetByTypeAsync(ServiceTypes type, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            var result = await context.Addresses.AsNoTracking().Where(x => x.Type == type)
                .ToListAsync(cancellationToken);
            foreach (var item in result)
            {
                item.Uri = UrFormatlHelper.NormalizeBaseUri(item.Uri);
            }

            return result;
        }

        public void UpdateAsync(Address address)
        {
            using var context = KioskDbContextFactory.CreateDbContext();
            // Update marks every column of the given object as modified, so the whole row is
            // rewritten by its key.
            context.Addresses.Update(address);
            context.SaveChanges();
        }

        public async Task UpdateAsync(List<Address> addresses, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Replaces the whole table. All rows are loaded and removed, the given list is added,
            // and one SaveChanges writes both in a single transaction. An empty list leaves the
            // table empty.
            var allAddresses = await context.Addresses.ToListAsync(cancellationToken);
            context.Addresses.RemoveRange(allAddresses);
            context.Addresses.AddRange(addresses);
            context.SaveChanges();
        }
    }
}
