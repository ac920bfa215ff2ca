/*
 * Defines a component with an initialization priority, a synchronous Initialize that returns
 * success, an Uninitialize counterpart, and an IsInitialized flag.
 */
using Garvifen.BusinessObjects.Enums;

namespace Interfaces
{
    /// <summary>
    /// Интерфейс инициализируемым компонентов
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Read-only InitializePriority value attached to each component.
        /// </summary>
        public Garvifen.BusinessObjects.Enums.InitializePriority InitPriority { get; }

        /// <summary>
        /// Выполняет иницализацию компонента
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Возвращает значение `true` при успешной инициализации.</returns>
        bool Initialize(CancellationToken token = default);

        /// <summary>
        /// Counterpart of Initialize that returns no result and takes an optional token.
        /// </summary>
        void Uninitialize(CancellationToken token = default);
        
        /// <summary>
        /// Возвращает значение `true` если компонент инициализирован.
        /// </summary>
        bool IsInitialized { get; }
    }
}
