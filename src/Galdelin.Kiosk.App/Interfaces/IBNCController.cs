namespace Interfaces;

/// <summary>
/// Интерфейс получения сведений о банках
/// </summary>
public interface IBNCController
{
    /// <summary>
    /// метод возвращает название банка по его MFO
    /// </summary>
    /// <param name="bankMfo"></param>
    /// <returns></returns>
    string GetBankNameByMfo(string bankMfo);
}
