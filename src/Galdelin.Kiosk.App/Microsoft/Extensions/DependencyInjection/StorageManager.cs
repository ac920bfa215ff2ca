/*
 * Loads the kiosk's XML storage file into one shared Storage object, creates a default file when
 * none exists, and writes the object back on Save. StorageManagerContainer builds the single
 * StorageManager, and its constructor runs Initialize: ensure the hidden directory, Load, raise an
 * older Version to CurrentVersion, then save if anything changed. Bootstrap hands that same
 * instance to dependency injection as itself, as IStorageManager and as a hosted service.
 */
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Modules.LocalStorage.Interfaces;
using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers;
using Galdelin.KioskConsts.PathData;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Xml.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        /// <summary>
        /// Реєструє сервіс керування локальним сховищем (<see cref="StorageManager"/>).
        /// Сервіс надає доступ до налаштувань і станів, що зберігаються на диску (між запусками).
        /// </summary>
        /// <param name="services">Колекція сервісів DI (Dependency Injection).</param>
        /// <returns>Та ж сама колекція <see cref="IServiceCollection"/> для чейнінга</returns>
        public static IServiceCollection AddLocalStorage(this IServiceCollection services)
        {
            // Reading StorageManagerContainer.StorageManager creates the instance on first access,
            // so the file is loaded, and possibly saved, during service registration, before the
            // host starts.
            services.AddSingleton(StorageManagerContainer.StorageManager);                                 
            // Both the interface and the hosted service resolve to the concrete singleton instead
            // of constructing new managers, so they share its Storage.
            services.AddSingleton<IStorageManager>(sp => sp.GetRequiredService<StorageManager>());         
            services.AddHostedService(sp => sp.GetRequiredService<StorageManager>());
            return services;
        }
    }
}

namespace Galdelin.Kiosk.Modules.LocalStorage
{
    public class StorageManager : IStorageManager, IDisposable, INotifyPropertyChanged, IHostedService
    {
        private const string StorageName = "garvifen_storage.xml";

        /// <summary>
        /// шлях зберегти файл storage
        /// </summary>
        public static string StoragePath => PathHelper.LocalStoragePath;
        /// <summary>
        /// Повний шлях до файла сховища, включаючи ім'я.
        /// </summary>
        public string FullStoragePath => Path.Combine(StoragePath, StorageName);

        public StorageManager()
        {
            // Field initializers run before this body, so this overwrites the false default;
            // Initialize returns true unless it throws, so the first StartAsync does nothing.
            _isInitialized = Initialize();
        }

        Storage _storage;

        /// <summary>
        /// Ініціалізує сервіс управління сховищем.
        /// Ця процедура повинна бути викликана перед будь-якими операціями зі сховищем.
        /// </summary>
        public bool Initialize()
        {
            bool needsSave = false;

            try
            {
                if (!Directory.Exists(StoragePath))
                {
                    var di = Directory.CreateDirectory(StoragePath);
                    // Hidden and System are added to the new directory's attributes; a failure
                    // here is only logged.
                    di.Attributes |= FileAttributes.Hidden | FileAttributes.System;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Помилка при створенні директорії {StoragePath}");
            }

            try
            {
                // A newly created default already carries CurrentVersion and skips migration; a
                // file stored at version 3 gives 3 < 4, so it is migrated and saved, as is the
                // Version 0 object Load returns on error.
                Storage = Load();
                if (Storage.Version < Storage.CurrentVersion)
                {
                    needsSave = true;
                    MigrateVersionSettings(Storage);
                }
            }
            catch (Exception ex)
            {
                // Also reached when Load returned null, because reading Version then throws; the
                // storage is replaced by a fresh default and saved.
                Logger.Error($"Міграція сховища неуспішна. {ex.Message}", ex);
                SetDefaultStorage(Storage);
                needsSave = true;
            }
            finally
            {
                if (needsSave)
                {
                    // Placed in finally so that both the migrated path and the default path get
                    // saved; with throwEx true a save failure propagates out of Initialize and the
                    // constructor.
                    Save(throwEx: true);
                }
            }
            return true;
        }

        /// <summary>
        /// Зберігає поточний стан сховища на диск.
        /// Серіалізує об'єкт <see cref="Storage"/> у XML формат.
        /// При помилці логує її та може викинути виняток (залежно від параметра).
        /// </summary>
        /// <param name="throwEx">Якщо true, виняток буде викинуто після логування помилки.</param>
        public void Save(bool throwEx = true)
        {
            try
            {
                if (!Directory.Exists(StoragePath))
                {
                    var di = Directory.CreateDirectory(StoragePath);
                    di.Attributes |= FileAttributes.Hidden | FileAttributes.System;
                }

                var ser = new XmlSerializer(typeof(Storage));
                // Opening with append false truncates the file; the serializer writes to the
                // underlying stream directly.
                using (var writer = new StreamWriter(FullStoragePath, false, new UTF8Encoding(false)))
                {
                    ser.Serialize(writer.BaseStream, Storage);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; with throwEx false the caller gets no sign of
                // failure.
                Logger.Error(ex.Message);
                if (throwEx)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// основные данные сохранения параметров
        /// </summary>
        public Storage Storage
        {
            get => _storage;
            set
            {
                if (_storage != value)
                {
                    _storage = value;
                    NotifyPropertyChanged("Storage");
                }
            }
        }

        /// <summary>
        /// Завантажує дані сховища з диску.
        /// Якщо створюється новий файл, ініціалізує дані значеннями за замовчуванням.
        /// При помилці логує її та повертає новий порожній об'єкт Storage.
        /// </summary>
        /// <returns>Завантажений об'єкт <see cref="Storage"/>.</returns>
        public Storage Load()
        {
            XmlSerializer deser = new XmlSerializer(typeof(Storage));
            try
            {
                // An absent file and one that is empty or whitespace-only after trimming both lead
                // to a new default, which overwrites the file.
                if (File.Exists(FullStoragePath))
                {
                    var xml = LoadXml(FullStoragePath);

                    if (!string.IsNullOrEmpty(xml))
                    {
                        using (var stringReader = new StringReader(xml))
                        {
                            // The as cast yields null if the deserializer returns no Storage;
                            // Initialize then falls back to defaults.
                            return deser.Deserialize(stringReader) as Storage;
                        }
                    }
                }

                Logger.Warning("Сховища не знайдено, створюємо нове..");
                Storage = new Storage();
                // SetDefaultStorage puts a new instance with CurrentVersion into the Storage
                // property, and Save writes it; a failing Save lands in the catch below.
                SetDefaultStorage(Storage);
                Save();
                Logger.Warning("Створено нове сховище.");              
                return Storage;
            }
            catch (Exception ex)
            {
                Logger.Error($"Помилка під час завантаження сховища {ex.Message}", ex);
                // This fresh object has Version 0 and is not assigned here; Initialize assigns it
                // and migrates it because 0 < CurrentVersion.
                return new Storage();
            }
        }

        #region Завантаження XML
        private string LoadXml(string path)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var strReader = new StreamReader(file))
            {
                string xml = strReader.ReadToEnd();
                return xml.Trim();
            }
        }
        #endregion

        #region Міграція

        private void MigrateVersionSettings(Storage newSetting)
        {
            Logger.Information("Міграція версії сховища: {0}ver. => {1}ver.", newSetting.Version, Storage.CurrentVersion);

            try
            {
                // Rereads the raw file to check its root element; a parse failure goes to the
                // catch, which resets the storage to defaults.
                string xml = LoadXml(FullStoragePath);
                XElement xmlDoc = XElement.Parse(xml);
                // XmlSerializer names the root element after the class; a file with another root
                // is left as loaded.
                if (xmlDoc.Name != "Storage")
                {
                    Logger.Information($"Поточне сховище має некоретний формат. Міграція зупинена.");
                    return;
                }

                // Оновлюємо версію сховища
                Storage.Version = Storage.CurrentVersion;
                Logger.Information("Міграція сховища виконана успішно.");
            }
            catch (Exception e)
            {
                Logger.Information("Міграція невдала.", e);
                SetDefaultStorage(newSetting);
            }
            finally
            {
                // Runs on every outcome and stamps CurrentVersion on the object passed in; on the
                // default path, Storage already holds a separate instance with that version.
                if (newSetting != null)
                {
                    newSetting.Version = Storage.CurrentVersion;
                }
            }
        }

        /// <summary>
        /// Рекурсивно обробляє XML-елементи та повертає їх список
        /// </summary>
        private List<StorageMigrateDataItem> GetElements(XElement element)
        {
            // Adds each direct child with this element's local name as its section, then recurses
            // into each child, so <Storage><Settings><A/></Settings></Storage> yields Settings
            // (Storage) before A (Settings).
            var result = new List<StorageMigrateDataItem>();
            if (element.HasElements)
            {
                var els = element.Elements();
                result.AddRange(els.Select(o => new StorageMigrateDataItem(o, element.Name.LocalName)).ToList());

                foreach (var el in element.Elements())
                {
                    result.AddRange(GetElements(el));
                }
            }

            return result;
        }

        #endregion



        /// <summary>
        /// Встановлює значення для сховища за замовчуванням.
        /// </summary>
        /// <param name="storage">Сховище для встановлення значень за замовчуванням.</param>
        private void SetDefaultStorage(Storage storage)
        {
            // The argument is replaced by a new Storage at once, which becomes the Storage
            // property and raises PropertyChanged before its Version is set.
            storage = new Storage();
            Storage = storage;
            storage.Version = Storage.CurrentVersion;
        }

        public void Dispose()
        {
        }

        ~StorageManager()
        {
            Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private static readonly Serilog.ILogger Logger = Log.ForContext(typeof(StorageManager));

        private bool _isInitialized = false;
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Skipped when the constructor already ran Initialize; after StopAsync clears the
            // flag, the next start reloads the file.
            if (!_isInitialized)
            {
                _isInitialized = Initialize();
            }
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _isInitialized = false;
            return Task.CompletedTask;
        }
    }

    public static class StorageManagerContainer
    {
        /// <summary>
        /// Created once, on first use of this class, and shared by every caller and by the DI
        /// registrations.
        /// </summary>
        public static StorageManager StorageManager { get; } = new StorageManager();
    }

    internal class StorageMigrateDataItem
    {
        public StorageMigrateDataItem(XElement el)
        {
            var attr = el.Attribute("name");
            Name = (attr != null) ? attr.Value : string.Empty;
            Section = el.Name.LocalName;
            Value = el.Value;
        }

        /// <summary>
        /// Uses the tag as the name and the parent's tag as the section; Value joins the text of
        /// all descendants.
        /// </summary>
        public StorageMigrateDataItem(XElement el, string section)
        {
            Name = el.Name.LocalName;
            Section = section;
            Value = el.Value;
        }

        public string Name { get; set; }
        public string Section { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Section}) => {Value}";
        }
    }
}
