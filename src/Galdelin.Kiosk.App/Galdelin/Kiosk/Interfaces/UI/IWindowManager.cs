/*
 * Controls the kiosk's main window and an ad player window. The ad player can be shown on a chosen
 * monitor, repositioned, or closed within a timeout that defaults to 5000 ms, and either window or
 * both can be restarted. Monitors lists the known displays and AdvertisementMonitorIndex names the
 * one used for ads. ShowAdPlayerWindow and UpdateAdPlayerWindowPosition default to monitor index
 * 2. OnSwitchedToMainWindow handlers return a Task, so subscribers can run asynchronous work.
 */
using SettingsConfig.Sections;

namespace Galdelin.Kiosk.Interfaces.UI;

/// <summary>
/// Интерфейс управления вспомоательными окнами
/// </summary>
public interface IWindowManager
{
     /// <summary>
    /// Мониторы
    /// </summary>
    List<string> Monitors { get; }

    /// <summary>
    /// Номер монитора, на который выводится окно рекламы
    /// </summary>
    int AdvertisementMonitorIndex { get; }

    /// <summary>
    /// Read-only count of the windows this manager reports as open.
    /// </summary>
    int OpenWindowsCount { get; }

    /// <summary>
    /// Событие для переключения в главное окно
    /// </summary>
    event Func<Task> OnSwitchedToMainWindow;

    /// <summary>
    /// Закрыть окно плеера
    /// </summary>
    /// <param name="timeoutMs">таймаут</param>
    void CloseAdPlayerWindow(int timeoutMs = 5000);

    /// <summary>
    /// Перезапустить окно плеера
    /// </summary>
    void RestartAdPlayerWindow();

    /// <summary>
    /// Перезапустить главное окно
    /// </summary>
    void RestartMainWindow();

    /// <summary>
    /// Перезапустить окна
    /// </summary>
    void RestartWindows();

    /// <summary>
    /// Открыть окно плеера
    /// </summary>
    /// <param name="monitorIndex">Номер монитора на который раскрывать окно плеера</param>
    void ShowAdPlayerWindow(int monitorIndex = 2);

    /// <summary>
    /// Перейти в главное окно
    /// </summary>
    /// <param name="localUrl">Локальный адрес страницы</param>
    void SwitchToMainWindow(string localUrl);

    /// <summary>
    /// Signals the UI to shut down; it returns void, so callers cannot await its completion.
    /// </summary>
    void TriggerShutdownUi();

    /// <summary>
    /// Обновляет позицию окна плеера
    /// </summary>
    /// <param name="position">Положение</param>
    /// <param name="monitorIndex">Номер монитора на который открыть позиционированное окно плеера</param>
    void UpdateAdPlayerWindowPosition(Position position, int monitorIndex = 2);
}
