namespace Interfaces;

/// <summary>
/// Интерфейс класса для отслеживания свободного места.
/// </summary>
public interface IFreeSpaceWatcher : IInitializable
{
    /// <summary>
    /// Возвращает значение `true` если последнее получение свободного места было с ошибкой
    /// </summary>
    bool HasError { get; }
    /// <summary>
    /// Последнее замеренное свободное место
    /// </summary>
    long LastFreeSpace { get; }
    /// <summary>
    /// Минимальное количество свободного места
    /// </summary>
    long MinimumLimit { get; }
}
