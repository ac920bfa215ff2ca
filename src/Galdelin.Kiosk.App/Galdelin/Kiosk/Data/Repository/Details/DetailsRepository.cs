/*
 * Reads and replaces two lookup tables of payment detail keys through short-lived EF Core
 * contexts. The details dictionary holds whole DetailsDictionary entities, and the blacklist holds
 * only string keys. Every method creates its own context from the injected factory and disposes it
 * before returning, so no tracked state carries over between calls and each query must produce its
 * result before returning. Reads are counts, key lists and a lookup by key, all without change
 * tracking. Updates replace a table wholesale: delete every row, add the new set, then save. Each
 * operation has a blocking and an async form that behave the same.
 */
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Model.Details;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Garvifen.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Details
{
    public class DetailsRepository :
        Base.BaseRepository,
        IDBDetailsManager
    {
        public DetailsRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {
        }
        /// <summary>
        /// Builds a fresh list on every get, so a caller that adds or removes keys changes only its
        /// own copy. The first entry comes from ValidationDataKey.PaySum and the rest are literal
        /// keys. This class never stores the list in the database or reads it back from there.
        /// </summary>
        public List<string> BlackListOfPaymentDetailsDefault
        {
            get => new List<string>()
            {
                ValidationDataKey.PaySum,
                "nfc_used",
                "is_token_card",
                "token_requestor",
                "card_reader_token_value",
                "card_reader_valid_till_value",
                "card_reader_value",
                "serial_number",
                "used_ivr_code_enter",
                "use_ivr_code_enter",
                "use_last_digits_of_сalling_number_enter",
                "call_number_of_attempts",
                "next_request_type_to_gen_otp",
                "allowed_verification_type_id",
                "passport_enter_required",
                "force_cns_method",
                "revalidate_all_services",
                "need_confirm_full_name",
                "full_name_comfirmed",
                "client_full_name_id",
                "last_client_full_name_id",
                "last_verification_client_full_name_id",
                "need_confirm_recipient_full_name",
                "recipient_full_name_comfirmed",
                "full_name_comfirmed",
                "recipient_full_name_verification_id",
                "is_service_list_logic"
            };
        }
        #region Details Dictionary
        public int GetDetailsDictionaryCount()
        {
            // The context lives only for this call and is disposed at the closing brace, and the
            // count runs as a single SQL COUNT query.
            using var context = KioskDbContextFactory.CreateDbContext();

            return context.DetailsDictionary.AsNoTracking()
                  .Count();
        }
        public async Task<int> GetDetailsDictionaryCountAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            return await context.DetailsDictionary.AsNoTracking()
                  .CountAsync(token);
        }
        #endregion

        #region Black List Details Dictionary
        public int GetBlacklistDetailsDictionaryCount()
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            return context.BlacklistDetailsDictionary.AsNoTracking()
                  .Count();
        }
        public async Task<int> GetBlacklistDetailsDictionaryCountAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            return await context.BlacklistDetailsDictionary.AsNoTracking()
                  .CountAsync(token);
        }
        #endregion

        #region Keys
        public IEnumerable<string> GetBlacklistDetailsKeys()
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // ToArray runs the query while the context is still alive; returning the bare Select
            // would hand back a deferred query bound to a context that is disposed by then.
            return context.BlacklistDetailsDictionary.AsNoTracking()
                .Select(x => x.Key).ToArray();
        }

        public async Task<IEnumerable<string>> GetBlacklistDetailsKeysAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            return await context.BlacklistDetailsDictionary.AsNoTracking()
                 .Select(x => x.Key).ToArrayAsync(token);
        }

        public DetailsDictionary GetUidForDetailsKey(string key)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // Returns the whole DetailsDictionary row, not a single id. SingleOrDefault gives null
            // when no row has this key and throws InvalidOperationException when two or more rows
            // share it.
            return context.DetailsDictionary.AsNoTracking()
                .Where(d => d.Key == key)
                .SingleOrDefault();
        }

        public async Task<DetailsDictionary> GetUidForDetailsKeyAsync(string key, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            return await context.DetailsDictionary.AsNoTracking()
                .Where(d => d.Key == key)
                .SingleOrDefaultAsync(token);
        }
        #endregion

        #region Update
        public void UpadateDetailsDictionary(IEnumerable<DetailsDictionary> displayDetails)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // ExecuteDelete sends the DELETE at once, outside the change tracker and before
            // SaveChanges; the transaction rolls it back if SaveChanges later fails, so the table
            // keeps its old rows.
            using var transaction = context.Database.BeginTransaction();
            context.DetailsDictionary.ExecuteDelete();
            // A null argument becomes an empty sequence, so calling with null only empties the
            // table.
            context.DetailsDictionary.AddRange(displayDetails ?? Enumerable.Empty<DetailsDictionary>());
            context.SaveChanges();
            transaction.Commit();
        }

        public async Task UpadateDetailsDictionaryAsync(IEnumerable<DetailsDictionary> displayDetails, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Same order as the blocking version, so cancellation after the delete but before
            // the commit rolls the delete back and keeps the old rows.
            await using var transaction = await context.Database.BeginTransactionAsync(token);
            await context.DetailsDictionary.ExecuteDeleteAsync(token);
            await context.DetailsDictionary.AddRangeAsync(displayDetails ?? Enumerable.Empty<DetailsDictionary>(), token);
            await context.SaveChangesAsync(token);
            await transaction.CommitAsync(token);
        }

        public void UpdateBlacklistDetailsKeys(IEnumerable<string> keys)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // Each string is wrapped in a new BlacklistDetailsDictionary with only Key set; a null
            // keys sequence clears the table and inserts nothing.
            using var transaction = context.Database.BeginTransaction();
            context.BlacklistDetailsDictionary.ExecuteDelete();
            context.BlacklistDetailsDictionary.AddRange(
                keys?.Select(x => new BlacklistDetailsDictionary { Key = x })
                ?? Enumerable.Empty<BlacklistDetailsDictionary>());
            context.SaveChanges();
            transaction.Commit();
        }

        public async Task UpdateBlacklistDetailsKeysAsync(IEnumerable<string> keys, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            await using var transaction = await context.Database.BeginTransactionAsync(token);
            await context.BlacklistDetailsDictionary.ExecuteDeleteAsync(token);
            context.BlacklistDetailsDictionary.AddRange(
                keys?.Select(x => new BlacklistDetailsDictionary { Key = x })
                ?? Enumerable.Empty<BlacklistDetailsDictionary>());
            await context.SaveChangesAsync(token);
            await transaction.CommitAsync(token);
        }
        #endregion
    }
}
