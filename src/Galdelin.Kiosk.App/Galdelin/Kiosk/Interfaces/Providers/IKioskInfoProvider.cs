namespace Galdelin.Kiosk.Interfaces.Providers;

/// <summary>
/// Интерфейс предоставления данных об инсталляции
/// </summary>
public interface IKioskInfoProvider
{
    /// <summary>
    /// Инсталляция Id
    /// </summary>
    int KioskId { get; }

    /// <summary>
    /// Инсталляция Address
    /// </summary>
    string KioskAdderss { get; }
}
