/*
 * Builds the kiosk service-menu settings tab by writing the Blazor render tree by hand. Six group
 * boxes hold inputs that read from the settings objects and write back into them through small
 * helpers, and each helper wraps one input in its own render region. The seven scheduled power
 * tasks are copied by position from the stored system-task list into editable wrappers, once at
 * start and again whenever that list reports a change. Just before the save they are written back
 * in the same order with their event types filled in. Cassette capacity is edited in a local field
 * and sent through MediatR, with a log line and an event-log record, only when it is non-zero and
 * differs from the stored value. After a save the task dispatcher is started without waiting, and
 * leaving the tab also saves.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Interfaces.UI;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using MediatR;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.CountInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;
using Galdelin.Kiosk.Interfaces.UI;
using Microsoft.Extensions.Logging;
using SettingsConfig.Sections;
using Position = SettingsConfig.Sections.Position;
using Settings = SettingsConfig.Settings;
using Galdelin.Kiosk.Data.Enums.Settings;
using Galdelin.Kiosk.SystemTasks.SystemTask;
using System.Threading.Tasks;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems
{
    /// <summary>
    /// A tab component whose whole markup comes from BuildRenderTree. The settings objects,
    /// SaveSetting, the logger and the mediator used below are members it inherits from
    /// BaseMenuTab.
    /// </summary>
    public class SettingsContent : BaseMenuTab
    {
        [Inject]
        public SystemTaskDispatcher SystemTaskDispatcher { get; set; }

        [Inject]
        public IWindowManager WindowManager { get; set; }

        [Inject]
        public Skins.SkinManager SkinManager { get; set; }

        const string NextRebootTimeTempalte = "Частота виходу на звязок: {0} хв";
        protected string NextRebootTime { get; set; }

        const string ConnectIntervalTimeTempalte = "Частота виходу на звязок: {0} хв";
        /// <summary>
        /// Filled once in LoadData from PingFrequency, so the label keeps that value until the tab
        /// is initialised again.
        /// </summary>
        protected string ConnectIntervalTime { get; set; }
        /// <summary>
        /// Set only as a side effect of reading Displays. Read it after Displays has been read in
        /// the same render.
        /// </summary>
        public bool CanSelectDisplay { get; set; }
        public List<SelectItem<string>> Displays
        {
            get
            {
                // A new list is built on every read. With one monitor Count is 1, so
                // CanSelectDisplay becomes false and both monitor selects are disabled. The
                // callers pass Displays before !CanSelectDisplay in one argument list, and C#
                // evaluates arguments left to right, so the flag is already fresh when it is read.
                var result = WindowManager.Monitors.ToSelectItems();
                CanSelectDisplay = result.Count > 1;
                return result;
            }
        }

        /// <summary>
        /// The options come from SettingsManager, and each caption is the position's ToString text.
        /// </summary>
        public List<SelectItem<Position>> MainMonitorPosition => SettingsManager.MainMonitorPosition.ToSelectItems(x => x.ToString(), x => x);

        /// <summary>
        /// Lists every value of the enum, and each caption is the value name.
        /// </summary>
        public List<SelectItem<EncashmentCheckType>> EncashmentCheckTypes => System.Enum.GetValues<EncashmentCheckType>().ToSelectItems(x => x.ToString(), x => x);

        /// <summary>
        /// Skin names are sorted alphabetically, so the order does not depend on the order of the
        /// dictionary.
        /// </summary>
        public List<SelectItem<string>> AvailableSkins =>  SkinManager.AvailableSkins.Keys.OrderBy(x => x).ToSelectItems();

        public List<SelectItem<ClickHandlerType>> ClickHandlerTypes => System.Enum.GetValues<ClickHandlerType>().ToSelectItems(x => x.ToString(), x => x);

        /// <summary>
        /// Range(0, 21) gives 150, 145, … down to 50 in steps of 5. The current UiScale is appended
        /// so an off-step value such as 87 still appears, and Distinct removes it again when it is
        /// already a step. The caption uses integer maths, for example 75 → "75% (960x768)" and 85
        /// → 1088x870 (870.4 is truncated).
        /// </summary>
        public List<SelectItem<int>> UiScales => Enumerable.Range(0, 21).Select(i => 150 - i * 5).Append(UISettings.UiScale).Distinct().OrderByDescending(x => x).ToSelectItems(x => $"{x}% ({1280 * x / 100}x{1024 * x / 100})", x => x);

        /// <summary>
        /// Page load
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Called directly with null sender and arguments so the task wrappers exist before the
            // first render binds to them. The same method later serves as the change handler.
            LoadTaskSettings(null, null);
            Subscribe();
            // Runs after the wrappers are built. It copies the stored cassette capacity into the
            // editable field.
            LoadData();
        }

        /// <summary>
        /// Before save Setting
        /// </summary>
        protected override void BeforeSaveSetting()
        {
            base.BeforeSaveSetting();

            // Copies the edited task wrappers back into the settings before the base save stores
            // them.
            SetSystemEventSettings();
            // Runs during the save, so the cassette capacity goes out by its own request alongside
            // the settings save.
            UpdateCassetteCapacity();
        }

        /// <summary>
        /// After save setting
        /// </summary>
        protected override void AfterSaveSetting()
        {
            // Restarts the system task timers with the saved settings.
            SystemTaskDispatcher.Dispatch();
        }

        /// <summary>
        /// Load datas
        /// </summary>
        private void LoadData()
        {
            // Formats the connect-interval text, for example a PingFrequency of 10 gives the
            // template with 10 in place of {0}.
            ConnectIntervalTime = string.Format(ConnectIntervalTimeTempalte, PingFrequency);
            // CassetteCapacityDbValue is the baseline that UpdateCassetteCapacity compares against
            // to decide whether anything changed.
            CassetteCapacity = CassetteCapacityDbValue;
        }

        /// <summary>
        /// dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Leaving the tab saves, so edits persist even when the user does not press save.
            SaveSetting();
        }

        #region ServiceCard

        [Inject]
        public IDeviceSearchManager<INfcReader> NfcReader { get; set; }

        /// <summary>
        /// False when the reader has no device or the device is not found. Otherwise it is true
        /// unless the ServiceCardUids property equals the string "1".
        /// </summary>
        public bool ServiceCardLoginEnabled => (NfcReader.Device?.IsFound ?? false) && KioskPropertyProvider.GetString(KioskPropertyKeys.ServiceCardUids) != "1";

        public Task OnServiceCardClickAsync()
        {
            // Saves first because the next step navigates away from this tab.
            SaveSetting();

            // тут нельзя очистить Bll контекст, так как он в CommandMenuItem.Action лежит в CurrentState.Value.DataContext очищает контекст только при возврате в штатное состояние текущий PaymentContext.
            ClearContext = false;
            // Запрещаем выход при выходе из стейта ReadingNfc
            ServiceMenuContext.NeedExitFormMenu = false;

            // Synchronous navigation, so the method returns a completed task to fit the Func<Task>
            // form of EventCallback.
            UIManager.LoadServiceMenuCardRegistrationPage();

            return Task.CompletedTask;
        }
        #endregion

        /// <summary>
        /// Matches the change-handler signature, so the settings object can call it whenever its
        /// task list changes. Each call replaces the wrapper objects the form is bound to.
        /// </summary>
        protected void LoadTaskSettings(INotifyPropertyChanged source, PropertyChangedEventArgs args)
        {
            // ToList takes a snapshot, so the positions stay stable while the wrappers are
            // created.
            var settings = Settings.SystemTaskSettings.Settings.ToList();
            // The position decides the meaning: 0 shutdown, 1 sleep, 2 hibernate, 3 low memory, 4
            // screen off, 5 reboot on no touches, 6 daily reboot. ElementAtOrDefault gives null
            // instead of throwing for a missing position; a list of five entries leaves positions
            // 5 and 6 null.
            ShutDownSetting = new(settings.ElementAtOrDefault(0));
            SleepEventSetting = new(settings.ElementAtOrDefault(1));
            HibernateEventSetting = new(settings.ElementAtOrDefault(2));
            LowMemoryEventSetting = new(settings.ElementAtOrDefault(3));
            ScreenOffEventSetting = new(settings.ElementAtOrDefault(4));
            RebootOnNoClickEventSetting = new(settings.ElementAtOrDefault(5));
            RebootEventSetting = new(settings.ElementAtOrDefault(6));

            // Re-renders so the inputs pick up the newly created wrappers.
            StateHasChangedOnUi();
        }

        private void Subscribe()
        {
            // Registers LoadTaskSettings so that later changes to SystemTaskSettings rebuild the
            // wrappers and redraw the tab.
            Subscribe(Settings.SystemTaskSettings, LoadTaskSettings);
        }

        private void UpdateCassetteCapacity()
        {
            // Skips the update for zero and for an unchanged value. With a stored 500, entering
            // 600 runs the block, entering 500 does nothing, and entering 0 keeps 500.
            if (CassetteCapacity != 0 && CassetteCapacityDbValue != CassetteCapacity)
            {
                // Blocks until the mediator request finishes, so the property is stored before the
                // log line is written.
                TaskHelper.RunSync(Mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.CassetteCapacity, CassetteCapacity.ToString(), false)));
                // Records who made the change and the new value.
                Logger.LogInformation($"Змінено CasetteCapacity. UserLogin: {UserLogin}, UserName:{UserName}, NewValue:{CassetteCapacity}");
                // Also writes a service-menu event-log record carrying the new capacity.
                TaskHelper.RunSync(Mediator.Send(new AddEventLog(EventSource.ServiceMenu, Galdelin.Kiosk.Data.Enums.EventCode.MenuEventChangeDefaultCassetteCapacity, CassetteCapacity.ToString(), false)));
            }
        }

        /// <summary>
        /// Turns each wrapper back into a stored setting and stamps its event type, so the stored
        /// list does not depend on what the wrapper carried.
        /// </summary>
        private void SetSystemEventSettings()
        {
            var shutDownSetting = ShutDownSetting.GetSystemTaskSetting();
            // The shutdown start type follows its checkbox: Scheduled when enabled, Disabled when
            // not.
            shutDownSetting.EventStartType = shutDownSetting.IsEnabled ? Garvifen.BusinessObjects.SystemEvent.SystemEventStartType.Scheduled : Garvifen.BusinessObjects.SystemEvent.SystemEventStartType.Disabled;
            shutDownSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.ShutDown;
            shutDownSetting.ExecutedInSpecifiedTimeInterval = ShutDownSetting.ExecutedInSpecifiedTimeInterval;

            var sleepEventSetting = SleepEventSetting.GetSystemTaskSetting();
            sleepEventSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.Sleep;

            var hibernateEventSetting = HibernateEventSetting.GetSystemTaskSetting();
            hibernateEventSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.Hibernate;

            var lowMemoryEventSetting = LowMemoryEventSetting.GetSystemTaskSetting();
            lowMemoryEventSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.LowMemory;
            // The low-memory task always gets the Monitoring start type, whatever its checkbox
            // says.
            lowMemoryEventSetting.EventStartType = Garvifen.BusinessObjects.SystemEvent.SystemEventStartType.Monitoring;

            var screenOffEventSetting = ScreenOffEventSetting.GetSystemTaskSetting();
            screenOffEventSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.ScreenOff;

            var rebootEventSetting = RebootOnNoClickEventSetting.GetSystemTaskSetting();
            rebootEventSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.Reboot;

            var restartEventSetting = RebootEventSetting.GetSystemTaskSetting();
            restartEventSetting.EventType = Garvifen.BusinessObjects.SystemEvent.SystemEventType.DailyReboot;
            restartEventSetting.EventStartType = Garvifen.BusinessObjects.SystemEvent.SystemEventStartType.Disabled;

            // Replaces the whole list in the same order that LoadTaskSettings reads by index.
            // Reordering either one would load each setting into the wrong row.
            Settings.SystemTaskSettings.Settings = new[]
            {
                shutDownSetting,
                sleepEventSetting,
                hibernateEventSetting,
                lowMemoryEventSetting,
                screenOffEventSetting,
                rebootEventSetting,
                restartEventSetting
            };
        }

        #region Layout

        /// <summary>
        /// Added as a bare attribute to every element this tab emits, so style rules keyed on that
        /// attribute match.
        /// </summary>
        private const string ScopeAttribute = "b-ijse5ix84b";
        /// <summary>
        /// Accepts a finished time from 00:00 to 23:59: hours 20–23 or 00–19, then a colon and
        /// minutes 00–59.
        /// </summary>
        private const string TimeCompleteMask = "^(20|21|22|23|[01]\\d)(:[0-5]\\d)$";
        /// <summary>
        /// Accepts partial time while the user types, for example "2", "21", "21:" and "21:3".
        /// </summary>
        private const string TimeProcessMask = "^(20|21|22|23|[01]\\d|[012])(:([0-5]\\d?)?)?$";
        /// <summary>
        /// The number masks allow a finished value of 1–4 digits, any run of digits while typing,
        /// and exactly four digits as full.
        /// </summary>
        private const string NumberCompleteMask = "\\d{1,4}";
        private const string NumberProcessMask = "\\d+";
        private const string NumberFullMask = "\\d{4}";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers jump by 3 after each OpenDiv because that helper uses the given
            // number plus the next two.
            OpenDiv(builder, 0, "content-host");
            // Each group box body is a RenderFragment, so it gets its own sequence space starting
            // at 0.
            AddGroupBox(builder, 3, "Головні налаштування", BuildMainSettings);
            AddGroupBox(builder, 4, "Задачі", BuildTasks);
            AddGroupBox(builder, 5, "Платежі", BuildPayments);
            AddGroupBox(builder, 6, "Статистика", BuildStatistics);
            AddGroupBox(builder, 7, "Налаштування сервісного меню", BuildServiceMenuSettings);
            AddGroupBox(builder, 8, "Налаштування дисплею", BuildDisplaySettings);
            builder.CloseElement();
        }

        private void BuildMainSettings(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "content-wrapper");
            AddGroupBox(builder, 3, "Налаштування відтворення реклами", BuildAdvertisementSettings);

            OpenDiv(builder, 4, "two-column-grid");
            AddLabel(builder, 7, "Головний монітор: ");
            // Disabled when there is only one monitor, because CanSelectDisplay has just been
            // refreshed by the Displays argument.
            AddSelectBox(builder, 8, Displays, UISettings.DispatcherMonitor, value => UISettings.DispatcherMonitor = value, !CanSelectDisplay);
            // Conditional blocks keep fixed sequence numbers, so Blazor can diff correctly when
            // the block appears or disappears.
            if (UISettings.OnlyOneMonitor)
            {
                AddLabel(builder, 9, "Головний екран: ");
                AddSelectBox(builder, 10, MainMonitorPosition, UISettings.MainMonitorPosition, value => UISettings.MainMonitorPosition = value);
            }
            AddLabel(builder, 11, "Активувати курсор:");
            AddCheckBox(builder, 12, UISettings.ShowMousePointer, value => UISettings.ShowMousePointer = value);
            AddLabel(builder, 13, "Переходити на полегшений інтерфейс на слабких системах");
            AddCheckBox(builder, 14, UISettings.UseSlimIfNotAccelerated, value => UISettings.UseSlimIfNotAccelerated = value);
            AddLabel(builder, 15, "Активувати freeze сторінки сервісів:");
            AddCheckBox(builder, 16, UISettings.NeedToFreezeServicesPage, value => UISettings.NeedToFreezeServicesPage = value);
            AddLabel(builder, 17, "Тривалість freeze сторінки сервісів:");
            // The freeze duration is limited to 0–20.
            AddCountInput(builder, 18, UISettings.FreezeDuration, value => UISettings.FreezeDuration = value, min: 0, max: 20);
            builder.CloseElement();

            AddGroupBox(builder, 19, "Налаштування періодичного зсуву контенту (механізм проти вигорання екрану)", BuildShiftScreenSettings);
            AddGroupBox(builder, 20, "Налаштування інтерфейсу", BuildInterfaceSettings);

            OpenDiv(builder, 21, "two-column-grid");
            AddLabel(builder, 24, "Кількість чеків інкасації:");
            // At most five encashment checks, and zero is allowed.
            AddCountInput(builder, 25, PrintersSettings.EncashCheckCount, value => PrintersSettings.EncashCheckCount = value, min: 0, max: 5);
            AddLabel(builder, 26, "Тип чеку інкасації:");
            AddSelectBox(builder, 27, EncashmentCheckTypes, PrintersSettings.EncashmentCheckType, value => PrintersSettings.EncashmentCheckType = value);
            AddLabel(builder, 28, "Інтервал перезавантаження при відсутності зв'язку (хвилин):");
            // The reboot timeout is limited to 5–180 minutes.
            AddCountInput(builder, 29, NetworkSettings.RebootTimeout, value => NetworkSettings.RebootTimeout = value, min: 5, max: 180);
            AddLabel(builder, 30, "Активувати тимчасовий перехід в гібернацію при відсутності зв'язку:");
            AddCheckBox(builder, 31, NetworkSettings.UseHibernationRestart, value => NetworkSettings.UseHibernationRestart = value);
            AddLabel(builder, 32, "Активувати тимчасовий перехід в гібернацію при відсутності зв'язку:");
            // The upper bound is the current RebootTimeout, so the hibernation timeout cannot be
            // set above it. The input is disabled while hibernation restart is off.
            AddCountInput(builder, 33, NetworkSettings.HibernationRestartTimeout, value => NetworkSettings.HibernationRestartTimeout = value, max: NetworkSettings.RebootTimeout, disabled: !NetworkSettings.UseHibernationRestart);
            AddLabel(builder, 34, "Переводити час та вимикати комп'ютер при відсутності зв'язку:");
            AddCheckBox(builder, 35, NetworkSettings.UseBiosRestart, value => NetworkSettings.UseBiosRestart = value);
            AddLabel(builder, 36, "При відсутності зв'язку вимикати через (хвилин):");
            // The timeout is limited to 1–60 minutes and is disabled while BIOS restart is off.
            AddCountInput(builder, 37, NetworkSettings.BiosRestartTimeout, value => NetworkSettings.BiosRestartTimeout = value, min: 1, max: 60, disabled: !NetworkSettings.UseBiosRestart);
            AddLabel(builder, 38, "Перед вимкненням переводити час на:");
            // The stored value is shown as a time string and parsed back to minutes through
            // TimeConverters. The input is disabled while BIOS restart is off.
            AddTimeTextBox(builder, 39, "Перед вимкненням переводити час на:",
                TimeConverters.MinutesToTimeString(NetworkSettings.BiosRestartMinutesTimespan),
                val => NetworkSettings.BiosRestartMinutesTimespan = TimeConverters.TimeStringToMinutes(val),
                !NetworkSettings.UseBiosRestart);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildAdvertisementSettings(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Активувати рекламу:");
            AddCheckBox(builder, 4, UISettings.AdvertisementPlayerEnabled, value => UISettings.AdvertisementPlayerEnabled = value);
            AddLabel(builder, 5, "Монітор для реклами: ");
            AddSelectBox(builder, 6, Displays, UISettings.AdvertisementPlayerMonitor, value => UISettings.AdvertisementPlayerMonitor = value, !CanSelectDisplay);
            if (UISettings.OnlyOneMonitor)
            {
                AddLabel(builder, 7, "Широкоформатний монітор:");
                AddCheckBox(builder, 8, UISettings.WideFormatMonitor, value => UISettings.WideFormatMonitor = value);
            }
            else
            {
                AddLabel(builder, 9, "Повноекранний режим (розтягнути рекламу на весь монітор):");
                AddCheckBox(builder, 10, UISettings.FullScreenMode, value => UISettings.FullScreenMode = value);
            }
            builder.CloseElement();
        }

        private void BuildShiftScreenSettings(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Увімкнути періодичний зсув контнтенту:");
            AddCheckBox(builder, 4, UISettings.EnableShiftScreenContent, value => UISettings.EnableShiftScreenContent = value);
            AddLabel(builder, 5, "Розмір зсуву в пікселях (min: 2, max: 20):");
            AddCountInput(builder, 6, UISettings.ShiftScreenContentSize, value => UISettings.ShiftScreenContentSize = value, min: 2, max: 20, step: 2);
            AddLabel(builder, 7, "Інтервал зсуву в секундах:");
            AddCountInput(builder, 8, UISettings.ShiftScreenContentInterval, value => UISettings.ShiftScreenContentInterval = value, min: 5, max: 3600, step: 5);
            builder.CloseElement();
        }

        private void BuildInterfaceSettings(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Активний інтерфейс:");
            AddSelectBox(builder, 4, AvailableSkins, UISettings.Skin, value => UISettings.Skin = value);
            AddLabel(builder, 5, "Обробник кліків по клавіатурі:");
            AddSelectBox(builder, 6, ClickHandlerTypes, UISettings.KeyboardClickHandlerType, value => UISettings.KeyboardClickHandlerType = value);
            builder.CloseElement();
        }

        private void BuildTasks(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");

            OpenDiv(builder, 3, "task-container");
            OpenDiv(builder, 6, "task-row");
            // Only the "to" time is disabled while shutdown is off. The enable checkbox sits in
            // the next grid cell.
            AddTimeRange(builder, 9, "Щоденно вимикати термінал з:", "Щоденно вимикати термінал з:", "Щоденно вимикати термінал по:", ShutDownSetting, !ShutDownSetting.IsEnabled);
            AddLabel(builder, 10, "(Час ввімкнення виставляється у BIOS)");
            builder.CloseElement();
            OpenDiv(builder, 11, "task-row");
            AddLabel(builder, 14, "Вимикати термінал ДО назначеного часу:");
            AddCheckBox(builder, 15, ShutDownSetting.ExecutedInSpecifiedTimeInterval, value => ShutDownSetting.ExecutedInSpecifiedTimeInterval = value, !ShutDownSetting.IsEnabled);
            builder.CloseElement();
            builder.CloseElement();
            AddCheckBox(builder, 16, ShutDownSetting.IsEnabled, value => ShutDownSetting.IsEnabled = value);

            AddTimeRangeTask(builder, 17, "Переходити в режим сну в період з:", "Переходити в режим сну в період з:", "Переходити в режим сну в період по:", SleepEventSetting);
            AddTimeRangeTask(builder, 18, "Переходити в режим гібернації в період з:", "Переходити в режим гібернації в період з:", "Переходити в режим гібернації в період по:", HibernateEventSetting);

            OpenDiv(builder, 19, "task-container");
            OpenDiv(builder, 22, "task-row");
            AddLabel(builder, 25, "Перезавантажити термінал, якщо вільної пам'яті менш ніж:");
            // Options is bound as text and holds the memory threshold.
            AddNumberTextBox(builder, 26, "Перезавантажити термінал, якщо вільної пам'яті менш ніж:", "Мегабайт:",
                LowMemoryEventSetting.Options, value => LowMemoryEventSetting.Options = value);
            AddLabel(builder, 27, "Частота перевірки:");
            // BeginTime is reused here as the check interval. It is shown with F0, so 15.0 appears
            // as "15".
            AddNumberTextBox(builder, 28, "Частота перевірки:", "Хвилини:",
                DoubleConverters.ToString(LowMemoryEventSetting.BeginTime, "F0"),
                val => LowMemoryEventSetting.BeginTime = DoubleConverters.FromString(val));
            builder.CloseElement();
            builder.CloseElement();
            AddCheckBox(builder, 29, LowMemoryEventSetting.IsEnabled, value => LowMemoryEventSetting.IsEnabled = value);

            AddTimeRangeTask(builder, 30, "Вимикати екран в період з:", "Вимикати екран в період з:", "Вимикати екран в період по:", ScreenOffEventSetting);

            OpenDiv(builder, 31, "task-container");
            OpenDiv(builder, 34, "task-row");
            // No end-disable argument is passed, so both times stay editable.
            AddTimeRange(builder, 37, "Перезавантажити термінал в період з", "Перезавантажити термінал в період з", "Перезавантажити термінал в період по:", RebootOnNoClickEventSetting);
            builder.CloseElement();
            OpenDiv(builder, 38, "task-row");
            AddLabel(builder, 41, "якщо не було дотиків :");
            // Options holds the number of minutes without touches.
            AddNumberTextBox(builder, 42, "Якщо не було дотиків:", "ХВ:",
                RebootOnNoClickEventSetting.Options, value => RebootOnNoClickEventSetting.Options = value);
            AddLabel(builder, 43, "хв");
            builder.CloseElement();
            builder.CloseElement();
            AddCheckBox(builder, 44, RebootOnNoClickEventSetting.IsEnabled, value => RebootOnNoClickEventSetting.IsEnabled = value);

            OpenDiv(builder, 45, "task-container");
            OpenDiv(builder, 48, "task-row");
            AddLabel(builder, 51, "Щоденне перезавантаження ОС терміналу о: ");
            // Only BeginTime is used, as the daily reboot time of day.
            AddTimeTextBox(builder, 52, "Щоденно перезавантажувати ОС терміналу о:",
                TimeConverters.MinutesToTimeString(RebootEventSetting.BeginTime),
                val => RebootEventSetting.BeginTime = TimeConverters.TimeStringToDoubleMinutes(val));
            builder.CloseElement();
            builder.CloseElement();
            AddCheckBox(builder, 53, RebootEventSetting.IsEnabled, value => RebootEventSetting.IsEnabled = value);

            builder.CloseElement();

            // Raw markup is not processed, so the scope attribute is written into the string by
            // hand.
            builder.AddMarkupContent(54, $"<div class=\"separator-line\" {ScopeAttribute}></div>");
            OpenDiv(builder, 55, "system-task-info");
            // Shows the text formatted in LoadData.
            AddLabel(builder, 58, NextRebootTime);
            AddLabel(builder, 59, ConnectIntervalTime);
            builder.CloseElement();
        }

        private void BuildPayments(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Дозволити роботу в офлайн режимі (приймати платежі без зв'язку):");
            AddCheckBox(builder, 4, Settings.AllowOfflinePayments, value => Settings.AllowOfflinePayments = value);

            AddLabel(builder, 5, "Максимально допустима кількість прийнятих, але не відправлених платежів, після якого термінал переходить в аварійний режим:");
            // Two digits at most (0–99). The process mask accepts an empty field while the user
            // types. The value is bound through Content, not Text.
            AddExtTextBox(builder, 6, "Максимально допустима кількість прийнятих, але не відправлених платежів:", "Кількість:",
                "^\\d{1,2}$", "^\\d{0,2}$", "^\\d{2}$", false, 2, false,
                IntConverters.ToString(Settings.NotSendPaymentsLimit, "D"),
                val => Settings.NotSendPaymentsLimit = IntConverters.FromString(val));

            // The scope attribute is written by hand on both the div and the br because this is
            // raw markup.
            builder.AddMarkupContent(7, $"<div {ScopeAttribute}>True - приймати платежі при збої в роботі принтера.<br {ScopeAttribute}>False - переходити в аварійний режим при збої принтера.</div>");
            AddCheckBox(builder, 8, PrinterSettings.WorkWithoutPrinter, value => PrinterSettings.WorkWithoutPrinter = value);

            AddLabel(builder, 9, "Ємність касети:");
            // Up to four digits (at most 9999). Edits change only the local field; the value is
            // stored during the save by UpdateCassetteCapacity.
            AddExtTextBox(builder, 10, "Ємність касети:", "Ємність касети:",
                "^\\d{1,4}$", "^\\d{0,4}$", "\\d{4}$", false, 4, false,
                IntConverters.ToString(CassetteCapacity, "D"),
                val => CassetteCapacity = IntConverters.FromString(val));

            AddLabel(builder, 11, "Робота без купюрника:");
            AddCheckBox(builder, 12, ValidatorSettings.AllowWorkWithOutValidator, value => ValidatorSettings.AllowWorkWithOutValidator = value);
            builder.CloseElement();
        }

        private void BuildStatistics(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Увімкнути збір статистики по сервісах:");
            AddCheckBox(builder, 4, StatisticsSettings.EnableServicesStatistic, value => StatisticsSettings.EnableServicesStatistic = value);
            AddLabel(builder, 5, "Інтервал відправки статистики по сервісах (год):");
            AddCountInput(builder, 6, StatisticsSettings.ServicesStatisticSendInterval, value => StatisticsSettings.ServicesStatisticSendInterval = value, min: 1, max: 60);
            builder.CloseElement();
        }

        private void BuildServiceMenuSettings(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Увімкнути підтверження виходу з СМ:");
            AddCheckBox(builder, 4, ServiceMenuSettings.UsePopUpForConfirmExitFromServiceMenu, value => ServiceMenuSettings.UsePopUpForConfirmExitFromServiceMenu = value);
            // The card button appears only while ServiceCardLoginEnabled is true.
            if (ServiceCardLoginEnabled)
            {
                AddLabel(builder, 5, "Налаштування картки для входу в СМ:");
                builder.OpenComponent<Button>(6);
                builder.AddComponentParameter(7, "Text", "Картка для входу");
                builder.AddComponentParameter(8, "CssClass", "command-btn service-card-btn");
                // With this tab as receiver, the click handler runs through the tab's event
                // handling.
                builder.AddComponentParameter(9, "OnClickAction", EventCallback.Factory.Create(this, OnServiceCardClickAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private void BuildDisplaySettings(RenderTreeBuilder builder)
        {
            OpenDiv(builder, 0, "two-column-grid");
            AddLabel(builder, 3, "Увімкнути встановлення розширення дисплею при старті:");
            AddCheckBox(builder, 4, UISettings.SetDispalyResulitionAfrterStart, value => UISettings.SetDispalyResulitionAfrterStart = value);
            AddLabel(builder, 5, "Автоматичний масштаб інтерфейсу (за роздільною здатністю монітора):");
            AddCheckBox(builder, 6, UISettings.AutoUiScale, value => UISettings.AutoUiScale = value);
            AddLabel(builder, 7, "Масштаб інтерфейсу (ручне встановлення):");
            // Disabled while the automatic scale is on, so the manual value only matters when
            // AutoUiScale is off.
            AddSelectBox(builder, 8, UiScales, UISettings.UiScale, value => UISettings.UiScale = value, UISettings.AutoUiScale);
            builder.CloseElement();
        }

        /// <summary>
        /// Leaves the div open. Every call needs a matching CloseElement, and it uses three
        /// sequence numbers starting at the one given.
        /// </summary>
        private static void OpenDiv(RenderTreeBuilder builder, int sequence, string cssClass)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, ScopeAttribute);
        }

        private static void AddLabel(RenderTreeBuilder builder, int sequence, string text)
        {
            // The region lets the inner numbers 0–2 repeat across calls without clashing in the
            // parent's sequence space.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, ScopeAttribute);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps the GroupBox in a region so any caller can use the same inner numbers.
        /// </summary>
        private static void AddGroupBox(RenderTreeBuilder builder, int sequence, string header, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<GroupBox>(0);
            builder.AddComponentParameter(1, "Header", header);
            builder.AddComponentParameter(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddCheckBox(RenderTreeBuilder builder, int sequence, bool isChecked, Action<bool> setter, bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<CheckBox>(0);
            // Disabled is passed only when given, so otherwise the CheckBox keeps its own default.
            if (disabled.HasValue)
                builder.AddComponentParameter(1, "Disabled", disabled.Value);
            builder.AddComponentParameter(2, "IsChecked", isChecked);
            builder.AddComponentParameter(3, "IsCheckedChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The items, current value and setter share T, so the select reports back typed values
        /// rather than strings.
        /// </summary>
        private void AddSelectBox<T>(RenderTreeBuilder builder, int sequence, List<SelectItem<T>> items, T value, Action<T> setter, bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SelectBox<T>>(0);
            builder.AddComponentParameter(1, "Items", items);
            if (disabled.HasValue)
                builder.AddComponentParameter(2, "Disabled", disabled.Value);
            builder.AddComponentParameter(3, "Value", value);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each limit is added only when non-null, so omitted limits leave the CountInput defaults
        /// in effect.
        /// </summary>
        private void AddCountInput(RenderTreeBuilder builder, int sequence, int count, Action<int> setter, int? min = null, int? max = null, int? step = null, bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<CountInput>(0);
            if (min.HasValue)
                builder.AddComponentParameter(1, "Min", min.Value);
            if (max.HasValue)
                builder.AddComponentParameter(2, "Max", max.Value);
            if (step.HasValue)
                builder.AddComponentParameter(3, "Step", step.Value);
            if (disabled.HasValue)
                builder.AddComponentParameter(4, "Disabled", disabled.Value);
            builder.AddComponentParameter(5, "Count", count);
            builder.AddComponentParameter(6, "CountChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddTimeRange(RenderTreeBuilder builder, int sequence, string label, string tagFrom, string tagTo, SystemTaskSettingClass setting, bool? endDisabled = null)
        {
            builder.OpenRegion(sequence);
            AddLabel(builder, 0, label);
            // The lambdas capture this wrapper instance, so edits go to whichever wrapper was
            // current when the row was rendered.
            AddTimeTextBox(builder, 1, tagFrom,
                TimeConverters.MinutesToTimeString(setting.BeginTime),
                val => setting.BeginTime = TimeConverters.TimeStringToDoubleMinutes(val));
            AddLabel(builder, 2, "по:");
            AddTimeTextBox(builder, 3, tagTo,
                TimeConverters.MinutesToTimeString(setting.EndTime),
                val => setting.EndTime = TimeConverters.TimeStringToDoubleMinutes(val),
                endDisabled);
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds the standard task row: a time range that is always editable, plus the enable
        /// checkbox next to it.
        /// </summary>
        private void AddTimeRangeTask(RenderTreeBuilder builder, int sequence, string label, string tagFrom, string tagTo, SystemTaskSettingClass setting)
        {
            builder.OpenRegion(sequence);
            OpenDiv(builder, 0, "task-container");
            OpenDiv(builder, 3, "task-row");
            AddTimeRange(builder, 6, label, tagFrom, tagTo, setting);
            builder.CloseElement();
            builder.CloseElement();
            AddCheckBox(builder, 7, setting.IsEnabled, value => setting.IsEnabled = value);
            builder.CloseRegion();
        }

        private void AddTimeTextBox(RenderTreeBuilder builder, int sequence, string tag, string text, Action<string> setter, bool? disabled = null)
        {
            // Uses text binding, a 50-character limit and the "**:**" display pattern. The time
            // masks serve as both complete and full masks.
            AddExtTextBox(builder, sequence, tag, "Час:", TimeCompleteMask, TimeProcessMask, TimeCompleteMask, true, 50, true, text, setter, disabled);
        }

        private void AddNumberTextBox(RenderTreeBuilder builder, int sequence, string tag, string labelText, string text, Action<string> setter)
        {
            // Uses text binding with the number masks, and the caller supplies the label text.
            AddExtTextBox(builder, sequence, tag, labelText, NumberCompleteMask, NumberProcessMask, NumberFullMask, false, 50, true, text, setter);
        }

        private void AddExtTextBox(RenderTreeBuilder builder, int sequence, string tag, string labelText,
            string completeMask, string processMask, string fullMask, bool isTimeInput, int maxChars,
            bool isTextBinding, string value, Action<string> setter, bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ExtTextBox>(0);
            builder.AddComponentParameter(1, "Tag", tag);
            builder.AddComponentParameter(2, "LabelText", labelText);
            // The text pair and the content pair have separate sequence numbers (18–21), so
            // switching the binding mode diffs cleanly.
            if (isTextBinding)
                builder.AddComponentParameter(3, "IsTextBinding", true);
            builder.AddComponentParameter(4, "CompleteMask", completeMask);
            builder.AddComponentParameter(5, "ProcessMask", processMask);
            builder.AddComponentParameter(6, "FullMask", fullMask);
            if (isTimeInput)
            {
                builder.AddComponentParameter(7, "DisplayPattern", "**:**");
                builder.AddComponentParameter(8, "MaskChar", '*');
            }
            builder.AddComponentParameter(9, "KeyboardType", KeyboardType.Numeric);
            builder.AddComponentParameter(10, "MaxChars", (int?)maxChars);
            builder.AddComponentParameter(11, "CssClass", "");
            builder.AddComponentParameter(12, "EnableHorizontalAutoscroll", true);
            builder.AddComponentParameter(13, "NeedOpenKeyboard", true);
            builder.AddComponentParameter(14, "SetValueOnOpen", false);
            builder.AddComponentParameter(15, "HighlightIsActive", true);
            if (disabled.HasValue)
                builder.AddComponentParameter(16, "Disabled", disabled.Value);
            builder.AddComponentParameter(17, "IsActive", true);
            // Only one pair is bound: Text/TextChanged when isTextBinding is true, otherwise
            // Content/ContentChanged.
            if (isTextBinding)
            {
                builder.AddComponentParameter(18, "Text", value);
                builder.AddComponentParameter(19, "TextChanged", EventCallback.Factory.Create(this, setter));
            }
            else
            {
                builder.AddComponentParameter(20, "Content", value);
                builder.AddComponentParameter(21, "ContentChanged", EventCallback.Factory.Create(this, setter));
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion
    }
}
