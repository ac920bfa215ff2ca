/*
 * Stores a dictionary mapping details keys to DetailsDictionary entries, and a blacklist of
 * details keys. Each read, update and count comes in sync and async forms, and every async method
 * takes an optional CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Model.Details;

namespace Interfaces.DB
{
	public interface IDBDetailsManager
	{
		List<string> BlackListOfPaymentDetailsDefault { get; }

		void UpadateDetailsDictionary(IEnumerable<DetailsDictionary> displayDetails);

		/// <summary>
		/// A lookup by string key returns a single DetailsDictionary; GetUidForDetailsKeyAsync does
		/// the same with a token.
		/// </summary>
		DetailsDictionary GetUidForDetailsKey(string key);

		IEnumerable<string> GetBlacklistDetailsKeys();

		void UpdateBlacklistDetailsKeys(IEnumerable<string> keys);

		Task<IEnumerable<string>> GetBlacklistDetailsKeysAsync(
			CancellationToken token = default(CancellationToken));

		Task UpadateDetailsDictionaryAsync(
			IEnumerable<DetailsDictionary> displayDetails,
			CancellationToken token = default(CancellationToken));

		Task UpdateBlacklistDetailsKeysAsync(IEnumerable<string> keys,
			CancellationToken token = default(CancellationToken));

		/// <summary>
		/// Both the dictionary count and the blacklist count are plain ints.
		/// </summary>
		int GetDetailsDictionaryCount();

		Task<int> GetDetailsDictionaryCountAsync(
			CancellationToken token = default(CancellationToken));

		int GetBlacklistDetailsDictionaryCount();

		Task<int> GetBlacklistDetailsDictionaryCountAsync(
			CancellationToken token = default(CancellationToken));

		Task<DetailsDictionary> GetUidForDetailsKeyAsync(string key,
			CancellationToken token = default(CancellationToken));
	}
}
