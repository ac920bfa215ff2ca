/*
 * Holds playlist file names, news strings, and weather and currency-rate lists, each replaced
 * through an Update method; UpdateNews takes news objects, while News returns strings.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Bigmir;

namespace Interfaces.DB
{
	public interface IDBAdvertisementManager
	{
		int PlayListFilesCount { get; }

		List<string> PlayListFiles { get; }

		List<string> News { get; }

		List<BigmirWeather> BigmirWeather { get; }

		List<BigmirCurrencyRate> CurrencyRates { get; }

		void UpdatePlayList(List<string> playList);

		void UpdateNews(IList<BigmirNews> news);

		void UpdateBigmirWeather(List<BigmirWeather> weathers);

		void UpdateCurrencyRates(List<BigmirCurrencyRate> rates);
	}
}
