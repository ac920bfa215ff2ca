/*
 * Keeps cassette records: opening and closing a cassette return long ids, bill info is read per
 * cassette id, installed and removed cassettes are marked as sent, and sent ones are deleted for a
 * period.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;

namespace Interfaces.DB
{
	public interface IDBCassetteManager
	{
		long OpenCassette(int capacity, int kioskId);

		long CloseCassette(int userId, DateTime dateTime);

		List<BillsInfo> GetCassetteBillsInfo(long cassetteId);

		List<BillsInfo> GetCassetteBillsInfoEx(long cassetteId);

		long LastOpenCassetteId { get; }

		Cassette LastOpenCassette { get; }

		long LastCasetteId { get; }

		Cassette InstalledCassette { get; }

		int InstalledCassetteCount { get; }

		Cassette RemovedCassette { get; }

		int RemovedCassetteCount { get; }

		Cassette LastRemovedCassette { get; }

		/// <summary>
		/// The DateTime? result lets a cassette report no removal time.
		/// </summary>
		DateTime? GetCassetteRemovedTime(long cassetteId);

		void MarkCassetteInstalledAsSent(long cassId);

		void MarkCassetteRemovedAsSent(long cassId);

		void DeleteCassette(long cassetteId);

		void DeleteSentCassettesForPeriod(DateTime dateTime);
	}
}
