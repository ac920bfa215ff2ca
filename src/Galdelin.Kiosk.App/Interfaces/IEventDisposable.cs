/*
 * Disposable object that also exposes a Disposed event alongside Dispose.
 */
namespace Interfaces
{
    /// <summary>
    /// Для отправки события при освобождении ресурсов
    /// </summary>
    public interface IEventDisposable: IDisposable
    {
        event EventHandler Disposed;
    }
}
