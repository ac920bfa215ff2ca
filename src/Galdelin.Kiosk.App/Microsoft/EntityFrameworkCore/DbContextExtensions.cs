/*
 * Marks each entity in a collection for insert or update on a DbContext without saving, so the
 * caller must still call SaveChanges. Entities with the same key are reduced to the first one, the
 * keys already stored are fetched in one query, and entities already tracked have their values
 * copied rather than being attached again.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Microsoft.EntityFrameworkCore;

public static class DbContextExtensions
{
    public static async Task AddOrUpdateAsync<T,TV>(this DbContext dbContext, IEnumerable<T> entities,  Expression<Func<T,TV>> idExpression, CancellationToken token)
        where T : class
    {
        //Getting DbSet
        var dbSet = dbContext.Set<T>();
        
        //Compiling Expression to get value (key) from T object
        var getId  = idExpression.Compile();

        //Remove duplicates
        var uniqueItems = entities.GroupBy(getId).Select(x=>x.First())
            .ToDictionary(getId);

        var dbItems = await dbSet
            .Select(idExpression)
            .Where(o=>uniqueItems.Keys.Contains(o))
            .ToListAsync(token);

        var dbItemsSet = dbItems.ToHashSet();

        var dbItemsCollection = dbContext.ChangeTracker.Entries<T>().Select(o => new
        {
            Id = getId(o.Entity), 
            Entry = o
        }).Where(o => uniqueItems.Keys.Contains(o.Id)).ToDictionary(o => o.Id, o => o.Entry);

        foreach (var item in uniqueItems.Values)
        {
            var id = getId(item);

            // A second instance with the key of an already tracked entity cannot be attached, so
            // its values are copied onto the tracked entry instead.
            if(dbItemsCollection.TryGetValue(id, out var collectionItem))
            {
                //in collection
                collectionItem.CurrentValues.SetValues(item);
                if (collectionItem.State != EntityState.Added)
                    collectionItem.State = EntityState.Modified;
                continue;
            }
            
            //not in collection
            var itemState = dbItemsSet.Contains(id) ? EntityState.Modified : EntityState.Added;
            dbContext.Entry(item).State = itemState;
        }
    }
}
