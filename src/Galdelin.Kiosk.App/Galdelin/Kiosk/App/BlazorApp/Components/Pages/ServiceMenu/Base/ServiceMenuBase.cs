/*
 * Serves as the common base for service menu pages. It injects the kiosk services they use,
 * exposes settings sections as read-through shortcuts over SettingsManager.Settings, and keeps a
 * copy of the signed-in user's details. OnInitialized sets the service menu background and then
 * wires each ServiceMenuContext value to a matching protected property, so derived pages such as
 * card registration read UserId and similar fields directly. Until a context value arrives, those
 * properties keep their defaults; for example, UserId stays 0. SaveSetting wraps the settings save
 * with hooks that derived pages can override.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Interfaces;
using Interfaces.Certificates;
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Serilog;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Base;

public class ServiceMenuBase : PageBase
{
    /// <summary>
    /// Source of every user field below. Subscribe copies its values into the matching properties.
    /// </summary>
    [Inject] public IServiceMenuContext ServiceMenuContext { get; set; }

    /// <summary>
    /// Shared by a page's text inputs and on-screen keyboard. The card registration page passes it
    /// to both its PIN box and its number keyboard, and uses it to activate the box when tapped.
    /// </summary>
    [Inject] public IInputMediator InputMediator { get; set; }

    [Inject] public ITerminalIdAccessor TerminalIdAccessor { get; set; }

    [Inject] public IKioskPropertyProvider KioskPropertyProvider { get; set; }

    [Inject] public IPaymentsReceiver PaymentsReceiver { get; set; }

    [Inject] public INetworkDeviceManager NetworkDeviceManager { get; set; }

    [Inject] public IRemoteController RemoteController { get; set; }

    [Inject] public SettingsConfig.SettingsManager SettingsManager { get; set; }

    [Inject] public Common.Interfaces.Theme.IPageThemeService PageThemeService { get; set; }
    
    /// <summary>
    /// Falls back to -1 when the accessor has no terminal id, so callers can test for a negative
    /// value.
    /// </summary>
    protected int TerminalId => TerminalIdAccessor.TerminalId ?? -1;
        
    /// <summary>
    /// Every section property below reads through this on each access, so they follow whatever
    /// Settings object the manager currently holds rather than a copy taken when the page started.
    /// </summary>
    public SettingsConfig.Settings Settings => SettingsManager.Settings;
        
    /// <summary>
    /// Настройки пользовательского интерфейса
    /// </summary>
    public SettingsConfig.Sections.UISettings UISettings => Settings.UISettings;
        
    /// <summary>
    /// Параметры принтера
    /// </summary>
    public SettingsConfig.Sections.PrintersSettings PrintersSettings => Settings.PrintersSettings;
        
    public SettingsConfig.Sections.NetworkSettings NetworkSettings => Settings.NetworkSettings;
        
    /// <summary>
    /// Returns the same section as PrintersSettings.
    /// </summary>
    public SettingsConfig.Sections.PrintersSettings PrinterSettings => Settings.PrintersSettings;
        
    public SettingsConfig.Sections.ValidatorSettings ValidatorSettings => Settings.ValidatorSettings;
        
        
    /// <summary>
    /// Настройки статистики
    /// </summary>
    public Modules.SettingsConfig.Sections.StatisticsSettings StatisticsSettings => Settings.StatisticsSettings;
        
    /// <summary>
    /// Настройки сервисного меню
    /// </summary>
    public Modules.SettingsConfig.Sections.ServiceMenuSettings
        ServiceMenuSettings => Settings.ServiceMenuSettings;
        
    public SettingsConfig.Sections.DeviceSettings DeviceSettings => Settings.DeviceSettings;
        
    /// <summary>
    /// Настройки GPRS модема
    /// </summary>
    public SettingsConfig.PPPSettings.GprsSettings GprsSettings => SettingsManager.GprsSettings;

    public Modules.SettingsConfig.Sections.CashDeskSettings CashDeskSettings => Settings.CashDeskSettings;
        

    /// <summary>
    /// Системные задачи
    /// </summary>
    public SettingsConfig.Sections.SystemEventSettings SystemTaskSettings => Settings.SystemTaskSettings;

    /// <summary>
    /// Each system task setting starts as a fresh default instance per page, so reads are never
    /// null before a derived page assigns its own.
    /// </summary>
    public SystemTaskSettingClass ShutDownSetting { get; protected set; } = new();
    public SystemTaskSettingClass SleepEventSetting { get; protected set; } = new();
    public SystemTaskSettingClass HibernateEventSetting { get; protected set; } = new();
    public SystemTaskSettingClass LowMemoryEventSetting { get; protected set; } = new();
    public SystemTaskSettingClass ScreenOffEventSetting { get; protected set; } = new();
    public SystemTaskSettingClass RebootOnNoClickEventSetting { get; protected set; } = new();
    public SystemTaskSettingClass RebootEventSetting { get; protected set; } = new();

    /// <summary>
    /// The stored value is read as whole seconds. 600 seconds is passed as the fallback and is also
    /// what the parser returns for non-integer text; for example, "30" gives 30 seconds and "abc"
    /// gives 600 seconds.
    /// </summary>
    public TimeSpan PingFrequency => KioskPropertyProvider.Get<TimeSpan>(KioskPropertyKeys.PingFrequency, TimeSpan.FromSeconds(600), val => int.TryParse(val, out int result) ? TimeSpan.FromSeconds(result) : TimeSpan.FromSeconds(600));
    /// <summary>
    /// Емкость кассеты
    /// </summary>
    protected int CassetteCapacity { get; set; } = 0;

    /// <summary>
    /// Read from the kiosk property store on every access, with 1000 as the fallback. It is
    /// separate from CassetteCapacity, which this class leaves at 0.
    /// </summary>
    protected int CassetteCapacityDbValue => KioskPropertyProvider.GetInt(KioskPropertyKeys.CassetteCapacity, 1000);
        
    /// <summary>
    /// UserId пользователя
    /// </summary>
    protected int UserId { get; set; }
        
    /// <summary>
    /// UserLogin пользователя
    /// </summary>
    protected string UserLogin { get; set; } = string.Empty;
        
    /// <summary>
    /// UserName пользователя
    /// </summary>
    protected string UserName { get; set; } = string.Empty;
        
    /// <summary>
    /// Email пользователя
    /// </summary>
    protected string UserEmail { get; set; } = string.Empty;

    /// <summary>
    /// Признак авторизации
    /// </summary>
    protected bool IsAuthorized { get; set; }
        
    /// <summary>
    /// Отправлять автоматически чек инкассации
    /// </summary>
    protected bool NeedToSendEncashmentCheckToEmail { get; set; }
        
    /// <summary>
    /// Роль пользователя
    /// </summary>
    protected int? UserRoleId { get; set; }
    /// <summary>
    /// Является администратором
    /// </summary>
    protected bool IsSystemUser { get; set; }
        
    /// <summary>
    /// Профиль группы
    /// </summary>
    protected int? UserGroupProfileId { get; set; }

    /// <summary>
    /// Опросы
    /// </summary>
    protected bool? IsOnlySurvey { get; set; }

    /// <summary>
    /// Какая вкладка отображается
    /// </summary>
    protected string SelectTabItem { get; set; }
        
    /// <summary>
    /// Очищать компонентные переменные при навигации
    /// </summary>
    protected bool ClearContext { get; set; } = true;
        
    /// <summary>
    /// The background class is set before base initialization, and the context subscriptions are
    /// made after it.
    /// </summary>
    protected override void OnInitialized()
    {
        PageThemeService.SetBackgroundClass("service-menu-background");
        base.OnInitialized();
        Subscribe();
    }
        
    /// <summary>
    /// Each callback assigns the delivered value to its matching property. The user properties are
    /// filled only through these callbacks and are not read again from ServiceMenuContext elsewhere
    /// in this class.
    /// </summary>
    private void Subscribe()
    {
        SubscribeTo(ServiceMenuContext.UserId, v => UserId = v);
        SubscribeTo(ServiceMenuContext.UserLogin, v => UserLogin = v);
        SubscribeTo(ServiceMenuContext.UserName, v => UserName = v);
        SubscribeTo(ServiceMenuContext.UserEmail, v => UserEmail = v);
        SubscribeTo(ServiceMenuContext.IsAuthorized, v => IsAuthorized = v);
        SubscribeTo(ServiceMenuContext.NeedToSendEncashmentCheckToEmail, v => NeedToSendEncashmentCheckToEmail = v);
        SubscribeTo(ServiceMenuContext.UserRoleId, v => UserRoleId = v);
        SubscribeTo(ServiceMenuContext.IsSystemUser, v => IsSystemUser = v);
        SubscribeTo(ServiceMenuContext.UserGroupProfileId, v => UserGroupProfileId = v);
        SubscribeTo(ServiceMenuContext.IsOnlySurvey, v => IsOnlySurvey = v);
        SubscribeTo(ServiceMenuContext.SelectTabItem, v => SelectTabItem = v);
    }

    /// <summary>
    /// The order is fixed: BeforeSaveSetting, then the save, then AfterSaveSetting. If Save throws,
    /// the after hook is skipped.
    /// </summary>
    protected void SaveSetting()
    {
        BeforeSaveSetting();
        SettingsManager.Save();
        AfterSaveSetting();
    }
        
    /// <summary>
    /// Empty by default; override to adjust Settings before they are written.
    /// </summary>
    protected virtual void BeforeSaveSetting()
    {
    }
        
    /// <summary>
    /// Empty by default; runs only after Save has returned without throwing.
    /// </summary>
    protected virtual void AfterSaveSetting()
    {
    }

    /// <summary>
    /// Always reports true for payments receiver state errors on service menu pages.
    /// </summary>
    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }
}
