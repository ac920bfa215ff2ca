/*
 * Keeps one Settings object and one modem settings object in step with XML files in a hidden
 * settings folder. The constructor runs Initialize, which loads the main file through Load and
 * rewrites any missing or stale temporary and backup copies. Load falls back to the temporary
 * copy, then the backup copy, then a Base64 string in local storage. Initialize then upgrades
 * older formats and always ends with Save. The modem settings take a separate path: an older file
 * is converted in place, otherwise built-in defaults are written. A FileSystemWatcher on the main
 * file triggers a delayed reload, and Save turns it off around its own writes.
 */
namespace SettingsConfig
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Garvifen.BusinessObjects.Printers;
    using Serilog;
    using Utilities.Base64Helper;
    using Galdelin.KioskConsts.PathData;
    using Galdelin.Kiosk.Modules.LocalStorage;
    using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.BaseMember;
    using Galdelin.Kiosk.Modules.SettingsConfig;

    /// <summary>
    /// Менеджер настроек.
    /// </summary>
    public sealed partial class SettingsManager : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances; Serilog attaches this class as the source context of every line
        /// logged through it.
        /// </summary>
        private static readonly ILogger Logger =
            Log.ForContext(typeof(SettingsManager));

        /// <summary>
        /// Stays null until SetupFileWatcher runs at the very end of Initialize. Save is reached
        /// earlier than that, which is why ToggleRaisingEvents checks for null before touching it.
        /// </summary>
        private FileSystemWatcher fsWatcher;

        #region Settings Names

        /// <summary>
        /// Only this name is watched for external changes; the backup and temporary names below are
        /// written by this class but never watched.
        /// </summary>
        private const string SettingsName = "garvifen.config";
        private const string SettingsNameBackup = "garvifen_backup.config";
        private const string SettingsNameTemporary = "garvifen_temporary.config";
        /// <summary>
        /// Name of the modem settings file; during conversion its old-format original is renamed
        /// with a ".backup" suffix added.
        /// </summary>
        private const string NetworkSettingsName = "gprs.config";
        /// <summary>
        /// Full paths are built by plain string concatenation, so this value has to end with a
        /// directory separator for the files to land inside the folder.
        /// </summary>
        public static readonly string SettingsPath = PathHelper.SettingsPath;

        #endregion Settings Names

        /// <summary>
        /// Backing fields for the two public properties. Assigning through the properties raises
        /// PropertyChanged, while Save and SaveToFile read the settings field directly.
        /// </summary>
        private Settings settings;
        private SettingsConfig.PPPSettings.GprsSettings gprsSettings;

        #region Properties

        /// <summary>
        /// Успешна ли инициализация настроек.
        /// </summary>
        public static bool InitializedSuccess { get; private set; }


        #endregion Properties

        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        public SettingsManager()
        {
            // The result lands in a static property, so with more than one instance it reflects
            // only the most recently constructed one.
            InitializedSuccess = Initialize();
        }

        /// <summary>
        /// Деструктор класса.
        /// </summary>
        ~SettingsManager()
        {
            // Finalization detaches the watcher handler, stops its events and disposes it through Dispose.
            Dispose();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Starts true and is cleared when Load has to leave the main file or the modem settings
        /// cannot be read as they are. Initialize returns it, and also uses it to tell whether the
        /// main file itself was read.
        /// </summary>
        private bool isFullySuccesfull = true;

        /// <summary>
        /// Инициализирует объект настроек.
        /// </summary>
        public bool Initialize()
        {
            // если не существует папка Settings, создаем ее и делаем ее скрытой
            if (!Directory.Exists(SettingsPath))
            {
                // Created hidden and system-flagged only when missing; an existing folder keeps
                // whatever attributes it already has.
                var dInfo = Directory.CreateDirectory(SettingsPath);
                dInfo.Attributes |= FileAttributes.Hidden | FileAttributes.System;
            }

            // Any exception in this block, including Load rethrowing when no copy could be read,
            // sends control to the old-format migration. The finally block then saves whatever
            // Settings holds at that point.
            try
            {
                // Загружаем настройки из файла
                Settings = this.Load();
                
                // True only when Load read the main file itself. If Load fell back to another
                // copy, the else branch rewrites the temporary and main files from what it
                // returned.
                if (isFullySuccesfull && File.Exists(FullSettingsPath))
                {
                    if (File.Exists(FullSettingsTemporaryPath))
                    {
                        // Both contents come through LoadXml, which trims them, so differences in
                        // leading or trailing whitespace alone do not count as a change.
                        var tempContent = LoadXml(FullSettingsTemporaryPath);
                        var originContent = LoadXml(FullSettingsPath);
                        // A temporary copy that differs from the main file is treated as stale:
                        // the backup and the temporary copy are both rewritten from the settings
                        // just read from the main file.
                        if (tempContent != originContent)
                        {
                            SaveToFile(FullSettingsBackupPath, Settings, null);
                            SaveToFile(FullSettingsTemporaryPath, Settings, null);
                        }
                    }
                    else
                    {
                        SaveToFile(FullSettingsTemporaryPath, Settings, null);
                    }

                    // Makes sure the backup exists even when the temporary copy already matched
                    // the main file.
                    if (!File.Exists(FullSettingsBackupPath))
                    {
                        SaveToFile(FullSettingsBackupPath, Settings, null);
                    }
                }
                else
                {
                    // Reached when the main file was missing or unreadable and Load returned a
                    // fallback copy. The temporary copy is written first, then the main file is
                    // recreated from the same object.
                    SaveToFile(FullSettingsTemporaryPath, Settings, null);
                    SaveToFile(FullSettingsPath, Settings, null);

                    Logger.Information($"Restore garvifen.config - відновлено з garvifen_backup.config.");
                }

                

                // If a fallback produced no Settings object, reading Version here throws and also
                // leads to the catch below. An older version number copies printer values from the
                // raw XML and saves the result stamped with CurrentVersion.
                if (Settings.Version < Settings.CurrentVersion)
                {
                    MigrateVersionSettings(Settings);
                }
            }
            catch (Exception)
            {
                // MigrateOldSettings handles only a file whose root is Configuration. When it
                // returns false, a fresh Settings with its own defaults replaces whatever was
                // loaded.
                if (!MigrateOldSettings())
                {
                    Logger.Information("Миграция неуспешна.Запись настроек по умолчанию");
                    Settings = new Settings();
                }
            }
            finally
            {
                // Runs on success and failure alike, so the files are reconciled from Settings on
                // every start. An exception from Save here leaves Initialize before the modem part
                // is reached.
                Save();
            }

            // The modem settings are handled after, and independently of, the main settings; their
            // failures only clear the success flag.
            if (File.Exists(FullNetworkPath))
            {
                try
                {
                    // Перетворення існуючих налаштувань gprs у формат xml
                    MigrateGprsSettings();
                    // The migration result is ignored here: a file already at the current version,
                    // or one just rewritten by the migration, is then read straight from disk.
                    GprsSettings = LoadNetwork();
                }
                catch (Exception)
                {
                    // Reached when the file still cannot be deserialized. A second migration
                    // attempt runs, and only if it also fails are the defaults from the Resources
                    // string loaded and written over the file.
                    if (!MigrateGprsSettings())
                    {
                        Logger.Information("Миграция gprs неуспешна.Запись настроек по умолчанию");
                        GprsSettings = LoadNetwork(Resources.DefaultGprs); 

                        Logger.Information("Запись настроек gprs по умолчанию");
                        SaveGprsSettings();
                    }

                    // Cleared even when the second migration succeeds, because the first read
                    // failed.
                    isFullySuccesfull = false;
                }
            }
            else
            {
                // Without a modem file the defaults are written out, so later starts find a file
                // and take the branch above.
                GprsSettings = LoadNetwork(Resources.DefaultGprs);
                Logger.Information("Запись настроек gprs по умолчанию");
                SaveGprsSettings();

                isFullySuccesfull = false;
            }

            // The watcher is created last, after every write Initialize makes, so none of those
            // writes triggers a reload.
            SetupFileWatcher();

            return isFullySuccesfull;
        }

        /// <summary>
        /// Public so other code can locate the main file; the three private paths below live in the
        /// same folder and differ only in file name.
        /// </summary>
        public string FullSettingsPath
        {
            get
            {
                return SettingsPath + SettingsName; 
            }
        }

        private string FullSettingsBackupPath
        {
            get
            {
                return SettingsPath + SettingsNameBackup;
            }
        }

        private string FullSettingsTemporaryPath
        {
            get
            {
                return SettingsPath + SettingsNameTemporary;
            }
        }

        private string FullNetworkPath
        {
            get
            {
                return SettingsPath + NetworkSettingsName;
            }
        }

        #region Settings

        /// <summary>
        /// Текущие настройки.
        /// </summary>
        public Settings Settings
        {
            get
            {
                return settings;
            }

            set
            {
                // Compares references, so assigning the same object again raises no
                // PropertyChanged, while a separate but equal copy does.
                if (settings != value)
                {
                    settings = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Settings

        #region Settings Miration

        /// <summary>
        /// Объект, синхронизирующий процесс миграции gprs настроек.
        /// </summary>
        private readonly object migrationLocker = new object();
        private delegate void LoadSettingsAsync(TimeSpan waitTime);

        #endregion Settings Miration

        #region Monitors Position

        /// <summary>
        /// Получить перечень возможных позиций монитора.
        /// </summary>
        public IEnumerable<Sections.Position> MainMonitorPosition
        {
            // Lists every value of the Position enum; the second-monitor property below returns
            // the same sequence.
            get { return Enum.GetValues(typeof(Sections.Position)).Cast<Sections.Position>(); }
        }

        /// <summary>
        /// Получить перечень возможных позиций монитора.
        /// </summary>
        public IEnumerable<Sections.Position> SecondMonitorPosition
        {
            get { return Enum.GetValues(typeof(Sections.Position)).Cast<Sections.Position>(); }
        }

        #endregion Monitors Position

        #region GPRS Settings

        public SettingsConfig.PPPSettings.GprsSettings GprsSettings
        {
            get
            {
                return gprsSettings;
            }

            set
            {
                // Same reference check as Settings; each new object raises PropertyChanged
                // carrying this property's name.
                if (gprsSettings != value)
                {
                    gprsSettings = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion GPRS Settings

        /// <summary>
        /// Получить параметр из перечня
        /// </summary>
        private static string GetValue(IEnumerable<SettingsMigrateDataItem> list, string name, string section)
        {
            // The first item matching both name and section wins, so duplicates later in the list
            // are ignored. Null is returned when nothing matches, and every caller treats null and
            // empty text alike.
            var item = list.FirstOrDefault(o => o.Name == name && o.Section == section);
            return item?.Value;
        }

        /// <summary>
        /// Получить значение аттрибута.
        /// </summary>
        /// <param name="attribute">Аттрибут.</param>
        /// <returns>Значение аттрибута если все хорошо, иначе string.Empty.</returns>
        private static string GetAttributeValue(XAttribute attribute)
        {
            // Returns empty text rather than null when the attribute is missing.
            return attribute != null ? attribute.Value : String.Empty;
        }

        /// <summary>
        /// Receives the object already loaded from the main file and fills in only the printer
        /// sections from that same file's raw XML; every other value stays as deserialized.
        /// </summary>
        private void MigrateVersionSettings(Settings newSetting)
        {
            Logger.Information("Миграция версии настроек запущена: {0}ver. => {1}ver.", 
                newSetting.Version, Settings.CurrentVersion);

            try
            {
                // The main file is reread as text so values can be looked up by element name and
                // parent section, independent of the layout of the current type.
                var xml = XElement.Parse(LoadXml(FullSettingsPath));
                // Only the current root name Settings is accepted here; a file with the old
                // Configuration root is left to MigrateOldSettings.
                if (xml.Name != "Settings")
                {
                    Logger.Information("Текущие настройки имеют некорректный формат. Миграция прекращена");
                    return;
                }

                Logger.Information("Перенос настроек начат");
                var options = GetElements(xml);
                // Only printer settings are carried over in this upgrade; the other Get helpers
                // are called only by MigrateOldSettings.
                GetPrinterSettings(newSetting, options);

                Logger.Information("Перенос настроек закончен. Миграция выполнена успешно");
            }
            catch (Exception ex)
            {
                Logger.Information("Миграция неудачна", ex);
                // Clearing the parameter makes the finally block skip saving. Version then stays
                // below CurrentVersion, so the upgrade is tried again the next time the version is
                // checked.
                newSetting = null;
            }
            finally
            {
                MigrationBackup(newSetting);
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Each element contributes all its direct children, each
        /// passed along with this element's local name, then everything below each child. For
        /// &lt;Settings&gt;&lt;PrinterSettings&gt;&lt;Type&gt;A&lt;/Type&gt;&lt;/PrinterSettings&gt;&lt;/Settings&gt;,
        /// the list holds PrinterSettings with Settings, then Type with PrinterSettings. Leaf
        /// elements add nothing.
        /// </summary>
        private List<SettingsMigrateDataItem> GetElements(XElement element)
        {
            List<SettingsMigrateDataItem> items = new List<SettingsMigrateDataItem>();

            if (element.HasElements)
            {
                var elements = element.Elements();
                items.AddRange(elements.Select(o => new SettingsMigrateDataItem(o, element.Name.LocalName)).ToList());

                foreach (XElement el in element.Elements())
                {
                    items.AddRange(GetElements(el));
                }
            }

            return items;
        }

        /// <summary>
        /// Применить и сохранить перенесённые настройки.
        /// </summary>
        /// <param name="newSetting">Настройки.</param>
        private void MigrationBackup(Settings newSetting)
        {
            // ложим новый конфиг под замену
            if (newSetting != null)
            {
                Logger.Information("Сохранение считанных параметров");

                // Replacing Settings raises PropertyChanged only if the object differs. The
                // version stamp is set before Save, so the written file no longer qualifies for
                // this upgrade.
                Settings = newSetting;
                Settings.Version = Settings.CurrentVersion;
                Save();

                Logger.Information("Сохранение считанных параметров успешно завершено");
            }
        }

        /// <summary>
        /// Миграция основных параметров.
        /// </summary>
        /// <param name="newSetting">Текущие настройки.</param>
        /// <param name="values">Старые настройки.</param>
        private static void GetOtherSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            // Each value below is applied only when present and non-empty. Numbers and flags that
            // fail to parse leave the existing value in place.
            var maxNotSendPaymentsCount = GetValue(values, "MaxNotSendPaymentsCount", "GlobalSettings");
            if (!string.IsNullOrEmpty(maxNotSendPaymentsCount))
            {
                int value;
                if (int.TryParse(maxNotSendPaymentsCount, out value))
                {
                    newSetting.NotSendPaymentsLimit = value;
                }
            }

            var barcodeReaderPort = GetValue(values, "BarcodeReaderPort", "GlobalSettings");
            if (!string.IsNullOrEmpty(barcodeReaderPort))
            {
                newSetting.DeviceSettings.BarcodeReaderPort = barcodeReaderPort;
            }

            var dispenserPort =  GetValue(values, "DispenserPort", "GlobalSettings");
            if (!string.IsNullOrEmpty(dispenserPort))
            {
                newSetting.DeviceSettings.DispenserPort = dispenserPort;
            }

            var dispenserType = GetValue(values, "DispenserType", "GlobalSettings");
            if (!string.IsNullOrEmpty(dispenserType))
            {
                newSetting.DeviceSettings.DispenserType = dispenserType;
            }

            var cardReaderType = GetValue(values, "CardReaderType", "GlobalSettings");
            if (!string.IsNullOrEmpty(cardReaderType))
            {
                newSetting.DeviceSettings.CardReaderType = cardReaderType;
            }

            // Autorun entries are stored as one string separated by '|', and empty pieces are
            // dropped: "a||b|" becomes two items, a and b.
            var autorunItems = GetValue(values, "Autorunner", "Autorun");
            if (!string.IsNullOrEmpty(autorunItems))
            {
                newSetting.AutorunItems = autorunItems.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Миграция настроек валидатора.
        /// </summary>
        /// <param name="newSetting">Текущие настройки.</param>
        /// <param name="values">Старые настройки.</param>
        private static void GetValidatorSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            // All four values come from the BillValidatorSettings section, and each key is written
            // to the property that shares its name.
            var validatorSelected = GetValue(values, "SelectedValidator", "BillValidatorSettings"); 
            if (!string.IsNullOrEmpty(validatorSelected))
            {
                newSetting.ValidatorSettings.SelectedValidator = validatorSelected;
            }

            var validatorCapacity = GetValue(values, "CassetteCapacity", "BillValidatorSettings"); 
            if (!string.IsNullOrEmpty(validatorCapacity))
            {
                int value;
                if (int.TryParse(validatorCapacity, out value))
                {
                    newSetting.ValidatorSettings.CasetteCapacity = value;
                }
            }

            var validatorSecure = GetValue(values, "AllowWorkWithOutValidator", "BillValidatorSettings");
            if (!string.IsNullOrEmpty(validatorSecure))
            {
                bool value;
                // bool.TryParse accepts "True" or "false" in any letter case, ignoring surrounding
                // whitespace; a value such as "1" is rejected and leaves the default.
                if (bool.TryParse(validatorSecure, out value))
                {
                    newSetting.ValidatorSettings.AllowWorkWithOutValidator = value;
                }
            }

            var validatorWorkWithoutPrinter = GetValue(values, "SecureMode", "BillValidatorSettings");
            if (!string.IsNullOrEmpty(validatorWorkWithoutPrinter))
            {
                bool value;
                if (bool.TryParse(validatorWorkWithoutPrinter, out value))
                {
                    newSetting.ValidatorSettings.SecureMode = value;
                }
            }
        }

        /// <summary>
        /// Миграция настроек принтеров.
        /// </summary>
        /// <param name="newSetting">Текущие настройки.</param>
        /// <param name="values">Старые настройки.</param>
        private static void GetPrinterSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            // Both global printer flags come from the PrinterSettings section before the
            // individual printer entries are filled.
            var printerWork = GetValue(values, "WorkWithoutPrinter", "PrinterSettings");
            if (!string.IsNullOrEmpty(printerWork))
            {
                bool value;
                if (bool.TryParse(printerWork, out value))
                {
                    newSetting.PrintersSettings.WorkWithoutPrinter = value;
                }
            }
            var printerUsePrinterManager = GetValue(values, "UsePrinterManager", "PrinterSettings");
            if (!string.IsNullOrEmpty(printerUsePrinterManager))
            {
                bool value;
                if (bool.TryParse(printerUsePrinterManager, out value))
                {
                    newSetting.PrintersSettings.UsePrinterManager = value;
                }
            }

            // The default printer is filled from PrinterSettings. A missing default entry is
            // replaced by a new PrinterTypeSettings so the parsed values have somewhere to go.
            newSetting.PrintersSettings.DefaultPrinter = ParsePrinterSettings(newSetting.PrintersSettings.DefaultPrinter ?? new PrinterTypeSettings(), values, "PrinterSettings");

            // A second entry is filled from SecondPrinterSettings only when the list already holds
            // more than one printer; migration never adds a printer.
            if (newSetting.PrintersSettings.Printers.Count > 1)
            {
                 newSetting.PrintersSettings[1] = ParsePrinterSettings(newSetting.PrintersSettings[1] ?? new PrinterTypeSettings(), values, "SecondPrinterSettings");
            }
        }

        /// <summary>
        /// Copies each known key into the given printer and returns that same object. Newer key
        /// names are tried first, with an older alias as fallback. The alias applies only when the
        /// first key is absent: PrinterType="" with Type="X" yields empty text, which is then
        /// skipped.
        /// </summary>
        private static PrinterTypeSettings ParsePrinterSettings(PrinterTypeSettings printer, List<SettingsMigrateDataItem> values, string section)
        {
            var printerType = GetValue(values, "PrinterType", section) ?? GetValue(values, "Type", section);
            if (!string.IsNullOrEmpty(printerType))
            {
                printer.Type = printerType;
            }

            var printerPort = GetValue(values, "PrinterPort", section) ?? GetValue(values, "Port", section);
            if (!string.IsNullOrEmpty(printerPort))
            {
                printer.Port = printerPort;
            }

            var printerName = GetValue(values, "PrinterName", section) ?? GetValue(values, "Name", section); 
            if (!string.IsNullOrEmpty(printerName))
            {
                printer.Name = printerName;
            }

            var barcodeType = GetValue(values, "BarcodeType", section);
            if (!string.IsNullOrEmpty(barcodeType))
            {
                printer.BarcodeType = barcodeType;
            }

            var cutPrinter = GetValue(values, "UseCommands", section);
            if (!string.IsNullOrEmpty(cutPrinter))
            {
                bool value;
                if (bool.TryParse(cutPrinter, out value))
                {
                    printer.UseCommands = value;
                }
            }

            // CuttAfterPrint is checked before CutAfterPrint, with the same rule that an empty
            // first value blocks the second.
            var printerCut = GetValue(values, "CuttAfterPrint", section) ?? GetValue(values, "CutAfterPrint", section); 
            if (!string.IsNullOrEmpty(printerCut))
            {
                bool value;
                if (bool.TryParse(printerCut, out value))
                {
                    printer.CutAfterPrint = value;
                }
            }

            var printerEncoding = GetValue(values, "Encoding", section);
            if (!string.IsNullOrEmpty(printerEncoding))
            {
                printer.Encoding = printerEncoding;
            }

            var printerAsImage = GetValue(values, "PrintAsImage", section);
            if (!string.IsNullOrEmpty(printerAsImage))
            {
                bool value;
                if (bool.TryParse(printerAsImage, out value))
                {
                    printer.PrintAsImage = value;
                }
            }

            // The last used name and port go to LastUsedPrinter and LastUsedPort, leaving the Name
            // and Port read above untouched.
            var printerLastPName = GetValue(values, "LastPrinterName", section);
            if (!string.IsNullOrEmpty(printerLastPName))
            {
                printer.LastUsedPrinter = printerLastPName;
            }

            var printerLastPort = GetValue(values, "LastPrinterPort", section);
            if (!string.IsNullOrEmpty(printerLastPort))
            {
                printer.LastUsedPort = printerLastPort;
            }

            return printer;
        }

        /// <summary>
        /// Миграция UI настроек.
        /// </summary>
        /// <param name="newSetting">Текущие настройки.</param>
        /// <param name="values">Старые настройки.</param>
        private static void GetUISettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            // Only the skin is read from the UISettings section; the advertisement and mouse
            // pointer flags come from GlobalSettings.
            var printerCut = GetValue(values, "EnableAdvertisementPlayer", "GlobalSettings");
            if (!string.IsNullOrEmpty(printerCut))
            {
                bool value;
                if (bool.TryParse(printerCut, out value))
                {
                    newSetting.UISettings.AdvertisementPlayerEnabled = value;
                }
            }

            var repl = GetValue(values, "ShowMousePointer", "GlobalSettings");
            if (!string.IsNullOrEmpty(repl))
            {
                bool value;
                if (bool.TryParse(repl, out value))
                {
                    newSetting.UISettings.ShowMousePointer = value;
                }
            }

            var skin = GetValue(values, "Skin", "UISettings");
            if (!string.IsNullOrEmpty(skin))
            {
                newSetting.UISettings.Skin = skin;
            }
        }

        /// <summary>
        /// Миграция сетевых настроек.
        /// </summary>
        /// <param name="newSetting">Текущие настройки.</param>
        /// <param name="values">Старые настройки.</param>
        private static void GetNetworkSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            // The address is copied as text exactly as stored.
            var kioskApiUrl = GetValue(values, "KioskApiURL", "GlobalSettings");
            if (!string.IsNullOrEmpty(kioskApiUrl))
            {
                newSetting.NetworkSettings.KioskApiURL = kioskApiUrl;
            }

            var connectionAbortive = GetValue(values, "ConnectionAbortiveAttemptsCount", "GlobalSettings");
            if (!string.IsNullOrEmpty(connectionAbortive))
            {
                int value;
                if (int.TryParse(connectionAbortive, out value))
                {
                    newSetting.NetworkSettings.RetryCount = value;
                }
            }

            // The stored number is taken as minutes: "5" becomes a five-minute ConnectionTimeout.
            var connectionTimeout = GetValue(values, "ConnectionBrokenTimeout", "GlobalSettings");
            if (!string.IsNullOrEmpty(connectionTimeout))
            {
                int value;
                if (int.TryParse(connectionTimeout, out value))
                {
                    newSetting.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(value);
                }
            }

            // UseGPRSModem wins whenever it is present. UseLan is consulted only when that key is
            // missing or empty, and it is inverted, so UseLan "True" gives UseModem false. A
            // present but unparsable UseGPRSModem leaves UseModem unchanged without looking at
            // UseLan.
            var useGprs = GetValue(values, "UseGPRSModem", "NetworkSettings");
            if (!string.IsNullOrEmpty(useGprs))
            {
                bool value;
                if (bool.TryParse(useGprs, out value))
                {
                    newSetting.NetworkSettings.UseModem = value;
                }
            }
            else
            {
                var useLan = GetValue(values, "UseLan", "NetworkSettings");
                if (!string.IsNullOrEmpty(useLan))
                {
                    bool value;
                    if (bool.TryParse(useLan, out value))
                    {
                        newSetting.NetworkSettings.UseModem = !value;
                    }
                }
            }

            var modemBrand = GetValue(values, "GPRSModemBrand", "NetworkSettings");
            if (!string.IsNullOrEmpty(modemBrand))
            {
                newSetting.NetworkSettings.ModemSettings.Brand = modemBrand;
            }
        }

        /// <summary>
        /// Загрузка старых настроек.
        /// </summary>
        /// <param name="path">Путь обращения к файлу настроек.</param>
        /// <returns>Документ настроек.</returns>
        private XElement LoadSettings(string path)
        {
            // Tries the given path and, on failure, the backup copy once. The recursion ends
            // there, because the backup path never retries; a broken backup rethrows its own
            // exception.
            XElement xml = null;

            try
            {
                xml = XElement.Load(path);

                return xml;
            }
            catch (Exception ex)
            {
                Logger.Information($"Помилка при завантаженні {Path.GetFileName(path)}\n{ex.Message}");
                
                if (path != FullSettingsBackupPath && File.Exists(FullSettingsBackupPath))
                {
                    return LoadSettings(FullSettingsBackupPath);
                }

                throw;
            }
        }

        /// <summary>
        /// Миграция старых настроек.
        /// </summary>
        /// <returns>Успешно ли выполнена миграция.</returns>
        private bool MigrateOldSettings()
        {
            // Declared outside the try so the finally block can hand it to MigrationBackup. It
            // stays null on every early return and on failure, in which case nothing is saved.
            Settings migratedSettings = null;
            Logger.Information("Миграция настроек запущена");

            try
            {
                var xml = LoadSettings(FullSettingsPath);
                // Only a file whose root is Configuration is converted here; the current Settings
                // root is rejected and false is returned.
                if (xml.Name != "Configuration")
                {
                    Logger.Information("Текущие настройки имеют некорректный формат. Миграция прекращена");
                    return false;
                }

                // Only direct children of the root are read, unlike the recursive GetElements used
                // by the version upgrade.
                var options = xml.Elements().Select(o => new SettingsMigrateDataItem(o)).ToList();
                // An empty Configuration element counts as failure, so Initialize falls back to
                // defaults.
                if (options.Count == 0)
                {
                    return false;
                }

                // The whole parsed list is written to the log, one item per line, before anything
                // is copied.
                Logger.Information("Настройки загружены. Загруженные параметры:\r\n" + options.Aggregate(string.Empty, (s, item) => s + item + "\r\n"));

                // Conversion starts from a fresh Settings, so any value absent from the old file
                // keeps that type's default.
                migratedSettings = new Settings();
                Logger.Information("Перенос настроек начат");
                GetNetworkSettings(migratedSettings, options);
                GetUISettings(migratedSettings, options);
                GetPrinterSettings(migratedSettings, options);
                GetValidatorSettings(migratedSettings, options);
                GetOtherSettings(migratedSettings, options);

                Logger.Information("Перенос настроек закончен. Миграция выполнена успешно"); 
                // Returning from inside try still runs the finally block, so the converted object
                // is saved before the caller sees true.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Information("Миграция неудачна", ex);
                migratedSettings = null;
                return false;
            }
            finally
            {
                MigrationBackup(migratedSettings);
            }
        }

        /// <summary>
        /// Миграция GPRS настроек.
        /// </summary>
        /// <returns>Результат миграции.</returns>
        private bool MigrateGprsSettings()
        {
            bool success;
            // The lock keeps two callers from converting and renaming the modem file at the same
            // time.
            lock (migrationLocker)
            {
                success = false;
                // Each row holds, in this order: the name to set, the two values compared with MCC
                // and MNC, then the balance commands and the phone number commands used when an
                // entry has none.
                var gprsDefaults = new[] {
                        new[] { "Vodafone", "255", "01", "*101#|*777*1#", "*161#" },
                        new[] { "Kyivstar", "255", "03", "*111#|*112#", "*161#" },
                        new[] { "Lifecell", "255", "06", "*111#|*121#", "*161#" },
                        new[] { "Utel", "255", "07", "*100#|*121#", "*161#" }
                    };


                var newSettings = new SettingsConfig.PPPSettings.GprsSettings();
                try
                {
                    // Reads raw text rather than calling LoadNetwork, so a file the current type
                    // cannot deserialize can still be read element by element.
                    var xml = XElement.Parse(LoadXml(FullNetworkPath));
                    if (xml.Name != "GprsSettings")
                    {
                        Logger.Information("Текущие gprs настройки имеют некорректный формат. Миграция прекращена");
                        return success;
                    }

                    // A file whose Version equals the current type's default Version counts as
                    // already converted: false is returned and the file is left untouched. An
                    // absent or empty Version means the old layout, and conversion proceeds.
                    var version = xml?.Element("Version")?.Value;
                    if (!string.IsNullOrEmpty(version))
                    {
                        if (xml.Element("Version")?.Value == newSettings.Version.ToString())
                        {
                            return success;
                        }
                    }

                    Logger.Information("Миграция gprs настроек запущена");

                    // Старі gprs налаштування не мають у собі версію. Додана версія 9.0.0.
                    // Для того щоб вітання оператора на головному екрані могло працювати, 
                    // додано коди на баланс та на номер телефону.
                    // Для сумісності цього з цим ініціалізуються стандартні дані для операторів
                    newSettings.Settings = xml.Element("Settings").Elements("GprsSetting").Select(o =>new SettingsConfig.PPPSettings.GprsSetting
                    {
                        Name = o.Element("Name")?.Value,
                        MCC = o.Element("MCC")?.Value,
                        MNC = o.Element("MNC")?.Value,
                        InitializeCommand = o.Element("InitializeCommand")?.Value,
                        Number = o.Element("Number")?.Value,
                        Login = o.Element("Login")?.Value,
                        Password = o.Element("Password")?.Value,
                        BalanceCommands = o.Element("BalanceCommands")?.Value,
                        PhoneNumberCommands = o.Element("PhoneNumberCommands")?.Value,
                    }).ToArray();

                    // Rows are matched on both MCC and MNC. A match always overwrites the name,
                    // but commands are filled only when the entry has none, so commands already in
                    // the file survive. Entries with no matching row keep everything as read.
                    foreach (var gprsSetting in newSettings.Settings)
                    {
                        var defaultSetting = gprsDefaults.FirstOrDefault(o => gprsSetting.MCC == o[1] && gprsSetting.MNC == o[2]);
                        if (defaultSetting != null)
                        {
                            gprsSetting.Name = defaultSetting[0];
                            gprsSetting.BalanceCommands = string.IsNullOrEmpty(gprsSetting.BalanceCommands)
                                ? defaultSetting[3]
                                : gprsSetting.BalanceCommands;
                            gprsSetting.PhoneNumberCommands = string.IsNullOrEmpty(gprsSetting.PhoneNumberCommands)
                                ? defaultSetting[4]
                                : gprsSetting.PhoneNumberCommands;
                        }
                    }

                    Logger.Information("Перенос GPRS настроек закончен. Миграция выполнена успешно");
                    success = true;
                    // success has to be true before this return, because the finally block reads
                    // it to decide whether to replace the file.
                    return success;
                }
                catch (Exception ex)
                {
                    Logger.Information("Миграция GPRS неудачна", ex);
                    newSettings = null;
                    return false;
                }
                finally
                {
                    // Runs after every return above, but acts only when the conversion finished
                    // and the file is still in place.
                    if (success && File.Exists(FullNetworkPath))
                    {
                        Logger.Information("Перемещение старого файла GPRS настроек");

                        // An existing .backup is never overwritten: the first original stays
                        // preserved, and later originals are simply replaced by the write below.
                        if (!File.Exists(FullNetworkPath + ".backup"))
                        {
                            File.Move(FullNetworkPath, FullNetworkPath + ".backup");
                        }


                        // ложим новый конфиг под замену
                        if (newSettings != null)
                        {
                            Logger.Information("Сохранение считанных GPRS параметров");

                            // Assigning the property raises PropertyChanged; the converted
                            // settings then overwrite the modem file in the current layout.
                            GprsSettings = newSettings;
                            SaveGprsSettings();

                            Logger.Information("Сохранение считанных GPRS параметров успешно завершено");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Инициализация FileSystemWatcher
        /// </summary>
        private void SetupFileWatcher()
        {
            // Only last-write changes to the main file raise Changed; the temporary and backup
            // copies and the modem file are not watched.
            fsWatcher = new FileSystemWatcher
            {
                Path = SettingsPath,
                NotifyFilter = NotifyFilters.LastWrite,
                Filter = SettingsName
            };

            fsWatcher.Changed += SettingsFileChanged;
            ToggleRaisingEvents(true);
        }

        /// <summary>
        /// Задача по обновлению настроек когда они были изменены извне
        /// </summary>
        /// <param name="timeout">Таймаут между изменениями</param>
        private async Task ReloadSettings(TimeSpan timeout)
        {
            // The delay gives the external writer time to finish, since Changed can fire while the
            // file is still being written.
            await Task.Delay((int)timeout.TotalMilliseconds);
            try
            {
                Logger.Information("Настройки были изменены извне. Загрузка настроек..");
                // Load goes through the same fallback chain as at start, so a half-written main
                // file can yield the temporary, backup or stored copy instead. Either way the
                // success flag is cleared.
                var reloadedSettings = Load();
                Logger.Information("Настройки загружены");

                // A null result keeps the current settings, yet listeners are still notified
                // below.
                if (reloadedSettings != null)
                {
                    Settings = reloadedSettings;
                    Logger.Information("Настройки применены");
                }

                SettingIsChangedExternally?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, because this runs on a background task that
                // nothing awaits.
                Logger.Information("Загрузка файла настроек неудачна", ex);
            }
        }

        /// <summary>
        /// Метод обработки события изменения файла настроек
        /// </summary>
        private void SettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            // Events stay off during the wait, the reload and one more second. A burst of writes
            // therefore leads to a single reload, and a write inside that roughly two-second
            // window raises no event.
            ToggleRaisingEvents(false);
            // The handler returns at once and the reload runs on the thread pool, so Settings can
            // be replaced on a thread other than the one reading it.
            Task.Run(async () =>
            {
                await ReloadSettings(TimeSpan.FromSeconds(1));
                await Task.Delay(TimeSpan.FromSeconds(1));
                ToggleRaisingEvents(true);
            });
        }

        /// <summary>
        /// Включить либо выключить слежение за файлом настроек
        /// </summary>
        /// <param name="state">Состояние(true - включить, false - выключить)</param>
        private void ToggleRaisingEvents(bool state)
        {
            if (fsWatcher != null)
            {
                // true starts raising events and false pauses them; the path and filter are kept
                // either way.
                fsWatcher.EnableRaisingEvents = state;
            }
        }

        /// <summary>
        /// Событие генерируется когда настройки были изменены извне
        /// </summary>
        public event EventHandler SettingIsChangedExternally;

        /// <summary>
        /// Raised by Save only when it actually rewrote the files; reloads caused by outside edits
        /// raise SettingIsChangedExternally instead.
        /// </summary>
        public event EventHandler SettingChanged;

        #region Load/Save

        /// <summary>
        /// Загрузка настроек из файла.
        /// </summary>
        public Settings Load()
        {
            // Read order: the main file, the temporary copy, the backup copy, then the string
            // stored under SettingsBackup in local storage. Each step runs only after the previous
            // one throws or its file is missing, and the first successful read is returned.
            var serializer = new XmlSerializer(typeof(Settings));

            try
            {
                string content = LoadXml(FullSettingsPath);

                using var reader = new StringReader(content);
                return serializer.Deserialize(reader) as Settings;
            }
            catch (Exception ex)
            {
                Logger.Error($"Помилка під час зчитування {Path.GetFileName(FullSettingsPath)}\n{ex.Message}");
                // Any fallback, even a successful one, marks the load as not fully successful.
                isFullySuccesfull = false;

                try
                {
                    // Пробуем загрузить файл резервной копии
                    var path = FullSettingsTemporaryPath;
                    if (File.Exists(path))
                    {
                        Logger.Information($"Спроба зчитування {Path.GetFileName(path)}");
                        var content = LoadXml(path);

                        using var reader = new StringReader(content);
                        var settings = serializer.Deserialize(reader) as Settings;
                        Logger.Information($"Завантажено {Path.GetFileName(path)}");
                        return settings;
                    }
                    else
                    {
                        Logger.Information($"Файл не знайдено {Path.GetFileName(path)}");
                    }
                }
                catch (Exception exFileError)
                {
                    Logger.Information($"Помилка під час зчитування {Path.GetFileName(FullSettingsTemporaryPath)}\n{exFileError.Message}");
                }

                #region Attempt to load backup settings

                try
                {
                    // Пробуем загрузить файл резервной копии
                    var path = FullSettingsBackupPath;
                    if (!File.Exists(path))
                    {
                        Logger.Information($"Не знайдено файл {Path.GetFileName(path)}");
                    }
                    else
                    {
                        Logger.Information($"Спроба зчитування {Path.GetFileName(path)}");
                        var content = LoadXml(path);

                        using var reader = new StringReader(content);
                        return serializer.Deserialize(reader) as Settings;
                    }
                }
                catch (Exception exFileError)
                {
                    Logger.Information($"Помилка під час зчитування {Path.GetFileName(FullSettingsBackupPath)}\n{exFileError.Message}");
                }

                #endregion

                // Read only when both file copies failed; the stored text is decoded with
                // Base64Helper.Base64URLDecode before deserialization.
                var settingsCache = StorageManagerContainer.StorageManager.Storage.Settings.GetValue<string>("SettingsBackup");
                if (string.IsNullOrEmpty(settingsCache))
                {
                    Logger.Information($"Не знайдено бекап в локальному сховищі.");
                    // throw inside this catch rethrows the exception from the main file; those
                    // from the fallbacks were only logged.
                    throw;
                }

                // A failure in decoding or deserializing this copy is not caught here and reaches
                // the caller.
                using var readerCache = new StringReader(Base64Helper.Base64URLDecode(settingsCache));
                return serializer.Deserialize(readerCache) as Settings;
            }
        }

        /// <summary>
        /// Load file content.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>File content.</returns>
        private string LoadXml(string path)
        {
            // FileShare.ReadWrite allows reading while another process still has the file open for
            // writing. A missing file throws, because FileMode.Open never creates one.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(fs);
            // Trimming makes the comparisons in Initialize and Save ignore surrounding whitespace.
            return reader.ReadToEnd().Trim();
        }
        
        /// <summary>
        /// Safe load file content.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>File content or null if file doesn't exist or can't be loaded.</returns>
        private string SafeLoadXml(string path)
        {
            // Returns null when the file is missing or cannot be read. In Save a null never equals
            // the fresh serialization, so a missing temporary copy forces all three files to be
            // rewritten.
            try
            {
                if (File.Exists(path))
                {
                    return LoadXml(path);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Загрузка gprs настроек из файла.
        /// </summary>
        public SettingsConfig.PPPSettings.GprsSettings LoadNetwork()
        {
            // Reads the modem file with the same sharing as LoadXml. A missing file, or content
            // the current type cannot deserialize, throws; Initialize relies on that to fall back
            // to conversion.
            var serializer = new XmlSerializer(typeof(SettingsConfig.PPPSettings.GprsSettings));
            using (var fs = new FileStream(FullNetworkPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
            {
                var content = reader.ReadToEnd().Trim();
                using (var sreader = new StringReader(content))
                {
                    return serializer.Deserialize(sreader) as SettingsConfig.PPPSettings.GprsSettings;
                }
            }
        }

        /// <summary>
        /// Загрузка GPRS настроек из текстовой строки.
        /// </summary>
        /// <param name="data">XML с настройками.</param>
        public SettingsConfig.PPPSettings.GprsSettings LoadNetwork(string data)
        {
            var serializer = new XmlSerializer(typeof(SettingsConfig.PPPSettings.GprsSettings));
            // data must not be null, since Trim is called on it first.
            using (var reader = new StringReader(data.Trim()))
            {
                return serializer.Deserialize(reader) as SettingsConfig.PPPSettings.GprsSettings;
            }
        }

        /// <summary>
        /// Replaces the current settings and writes them. A version older than CurrentVersion is
        /// then upgraded from the file just written.
        /// </summary>
        public void Save(Settings settingsToSave)
        {
            if (settingsToSave == null)
            {
                // Null is rejected before anything changes.
                throw new ArgumentNullException($"Argument {nameof(settingsToSave)} cannot be null.");
            }

            try
            {
                // Assignment comes first, because the parameterless Save writes whatever the
                // Settings property holds.
                Settings = settingsToSave;
                Save();

                if (Settings.Version < Settings.CurrentVersion)
                {
                    MigrateVersionSettings(Settings);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown to the caller.
                Logger.Error($"Не вдалося зберегти налаштування. {ex.Message}", ex);
                // Загружаем то, что уже есть, чтобы инициализировать объект новыми данными
                Settings = Load();
            }
        }

        /// <summary>
        /// Сохранение текущих настроек.
        /// </summary>
        public void Save()
        {
            // Раз мы сами будем сохранять файл, то отключим слежение за файлом, так как будем получать события об его изменении.
            ToggleRaisingEvents(false);

            try
            {
                // One serializer is created and reused for every write in this call.
                var serializer = new XmlSerializer(typeof(Settings));
                string serialized = SerializeToXml(Settings);

                // A missing main or backup file is created first, straight from Settings, so both
                // exist even if the comparison below finds nothing to change.
                if (!File.Exists(FullSettingsPath))
                {
                    using var writer = new StreamWriter(FullSettingsPath, false, new UTF8Encoding(false));
                    serializer.Serialize(writer.BaseStream, Settings);
                }

                if (!File.Exists(FullSettingsBackupPath))
                {
                    using var writer = new StreamWriter(FullSettingsBackupPath, false, new UTF8Encoding(false));
                    serializer.Serialize(writer.BaseStream, Settings);
                }

                // The temporary copy is the reference for change. Only when its text differs from
                // the fresh serialization are the main, temporary and backup files rewritten, in
                // that order.
                string temporary = SafeLoadXml(FullSettingsTemporaryPath);
                if (temporary != serialized)
                {
                    SaveToFile(FullSettingsPath, settings, serializer);
                    SaveToFile(FullSettingsTemporaryPath, settings, serializer);
                    // Дополнительные проверки на сохранение данных об изменении файлов
                    SaveToFile(FullSettingsBackupPath, settings, serializer);

                    // Raised once per Save, and only after all three writes succeeded.
                    SettingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // The error is rethrown after logging, while the finally block still turns the
                // watcher back on.
                throw;
            }
            finally
            {
                // Включаем обратно слежение за файлом настроек..
                ToggleRaisingEvents(true);
            }
        }

        /// <summary>
        /// Сохранение текущих GPRS настроек.
        /// </summary>
        private void SaveGprsSettings()
        {
            // Overwrites the modem file directly, with no temporary or backup copy and without
            // pausing the watcher, which does not watch this file.
            var serializer = new XmlSerializer(typeof(SettingsConfig.PPPSettings.GprsSettings));
            using (var writer = new StreamWriter(FullNetworkPath, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(writer.BaseStream, GprsSettings);
            }
        }

        #endregion Load/Save

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Detaching the handler stops further Changed events from reaching
            // SettingsFileChanged. The watcher is then disposed and cleared, so a second call
            // finds no watcher and does nothing.
            if (fsWatcher != null)
            {
                fsWatcher.Changed -= SettingsFileChanged;
                ToggleRaisingEvents(false);
                fsWatcher.Dispose();
                fsWatcher = null;
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Данное событие возникает когда было изменено одно из свойств класса.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывается при изменении свойства.
        /// </summary>
        /// <param name="name">Название свойства.</param>
        private void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            // Copying the delegate first means that a subscriber removed on another thread between
            // the check and the call cannot lead to invoking null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        /// Формирует строчку из Settings.
        /// </summary>
        /// <returns>Строка содержащая сериализованые данные.</returns>
        public static string SerializeToXml(Settings obj)
        {
            // Serializes into memory the same way SaveToFile writes to disk, rewinds the stream
            // and reads it back as text. Save uses this to compare what it would write with what
            // the temporary copy holds.
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter tw = new StreamWriter(ms, new UTF8Encoding(false)))
                {
                    serializer.Serialize(tw.BaseStream, obj);
                    tw.Flush();
                    ms.Seek(0, SeekOrigin.Begin);

                    using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// A null serializer gets a new one for Settings. The target file is truncated and
        /// rewritten in place; if one copy ends up unreadable, Load can still fall back to the
        /// separate temporary and backup copies.
        /// </summary>
        private void SaveToFile(string filePath, Settings settings, XmlSerializer serializer = null)
        {
            serializer = serializer ?? new XmlSerializer(typeof(Settings));
            using (var writer = new StreamWriter(filePath, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(writer.BaseStream, settings);
            }
        }
        #endregion Methods
    }
}
