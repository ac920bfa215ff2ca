namespace Interfaces
{
    /// <summary>
    /// Интерфейс страниц приема наличных
    /// </summary>
    public interface IMoneyReceivePage
    {
        /// <summary>
        /// Завершить прием наличных
        /// </summary>
        /// <param name="force"></param>
        /// <returns></returns>
        bool CompleteReceive(bool force = false);
    }
}
