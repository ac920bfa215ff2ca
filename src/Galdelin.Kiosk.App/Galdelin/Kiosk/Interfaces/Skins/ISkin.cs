/*
 * Describes one UI skin: its name, its start pages, its CSS classes, and a set of feature flags.
 * The flags cover offline work, cash-desk mode, an identity requirement for flagged services,
 * animations, garlands, the header, and a light variant. Most int members are UIDs that point at
 * web-UI pages or texts, such as the start page, the QR start page and its description and
 * message, the bot and pay-status link texts, and the label for a full receiving cassette.
 */
namespace Galdelin.Kiosk.Interfaces.Skins;

/// <summary>
/// Every member is get-only, so consumers can only read a skin. StartPage and UiStartPage are
/// strings, while UiStartUid and UiStartQrUid are integer UIDs.
/// </summary>
public interface ISkin
{
    /// <summary>
    /// Название скина
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Страница запуска
    /// </summary>
    string StartPage { get; }

    /// <summary>
    /// Страница указанная в Web-ui
    /// </summary>
    string UiStartPage { get; }
        
    /// <summary>
    /// Работает оффлайн
    /// </summary>
    bool WorksOffline { get; }
        
    /// <summary>
    /// Касса
    /// </summary>
    bool IsCashDesk { get; }

    /// <summary>
    /// При попадании на сервис с признаком, требуется идентификация
    /// </summary>
    bool IsIdentity { get; }

    /// <summary>
    /// Анимации
    /// </summary>
    bool AnimationsEnabled { get; }

    /// <summary>
    /// Uid страницы запуска из Web-ui
    /// </summary>
    int UiStartUid { get; }

    /// <summary>
    /// Отображать шапку касты
    /// </summary>
    bool ShowHeaderForSkin { get; }

    /// <summary>
    /// Отображать гирлянды (падающий лист, хлопушки в новый год)
    /// </summary>
    bool GarlandsAnimationsIsEnabled { get; }

    /// <summary>
    /// UID страницы для отображения QR тг бота
    /// </summary>
    int InfoPsTgBotUid { get; }
    
    /// <summary>
    /// UID страницы текст для ссылки на ТГ-бота 
    /// </summary>
    int InfoPsTgBotAddressUid { get; }
    
    /// <summary>
    /// UID страницы текст для QR ссылки на ТГ-бота
    /// </summary>
    int InfoPsTgBotQRAddressUid { get; }
    
    /// <summary>
    /// UID страницы текст для QR ссылки на сайт соц. поддержки
    /// </summary>
    int InfoPsPayStatusQRAddressUid { get; }
    
    /// <summary>
    /// CSS классы скина
    /// </summary>
    string CssClasses { get; }
    
    /// <summary>
    /// Светлый вариант
    /// </summary>
    bool IsLight { get; }

    /// <summary>
    /// UID страницы запуска QR из Web-ui
    /// </summary>
    int UiStartQrUid { get; }
    
    /// <summary>
    /// UID с описанием страницы запуска QR из Web-ui
    /// </summary>
    int UiStartQrDescriptionUid { get; }
    
    /// <summary>
    /// UID с описанием страницы запуска QR из Web-ui
    /// </summary>
    int UiStartQrMessageUid { get; }
    
    /// <summary>
    /// UID лексемы "не годна" для принимающей кассеты
    /// </summary>
    int CassetteFullUid { get; }
}
