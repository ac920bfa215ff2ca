using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Interfaces.Providers
{
    /// <summary>
    /// Интерфейс хелпера для локализации параметра
    /// </summary>
    public interface IParameterLocalizer
    {
        /// <summary>
        /// Асинхронно получить локализованное значение параметра по его имени (имя должно совпадать с его значением из DictionaryInfo)
        /// </summary>
        /// <param name="paramName">искомый параметр</param>
        /// <param name="defaultParamName">параметр используемый по умолчанию, если искомый не найден</param>
        /// <param name="uid">код языка. По умолчанию выбирается из контекста</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<PaymentDetailsDictionaryInfo> GetLocalizedParameterAsync(string paramName, string defaultParamName = null,
            int? uid = null, CancellationToken token = default);
        /// <summary>
        /// Асинхронно получить локализованное значение параметра по его значению (строка должна совпадать с его значением из DictionaryInfo)
        /// </summary>
        /// <param name="stringValue">искомый параметр</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<PaymentDetailsDictionaryInfo> GetParameterInfoAsync(string stringValue, CancellationToken token = default);
    }
}
