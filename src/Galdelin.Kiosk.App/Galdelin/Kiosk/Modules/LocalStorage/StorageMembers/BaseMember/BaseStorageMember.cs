/*
 * Gives each storage member a string-keyed dictionary of values that serializes to XML, typed read
 * helpers over that dictionary, and change notification. Writes and removals go through one lock
 * and raise PropertyChanged with the name Properties.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Utilities.DataStructures;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.BaseMember
{
    /// <summary>
    /// базовый класс для учетки данных
    /// </summary>
    public class BaseStorageMember : INotifyPropertyChanged
    {
        private SerializableDictionary<string, object> _properties = new SerializableDictionary<string, object>();
        /// <summary>
        /// Static, so SetValue and RemoveValue on every instance of every subclass share one lock;
        /// reads through GetValue, ValueFor and Value take no lock.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// данные учетки 
        /// </summary>
        public SerializableDictionary<string, object> Properties
        {
            get => _properties;
            set
            {
                _properties = value;
                NotifyPropertyChanged("Properties");
            }
        }

        /// <summary>
        /// GetValue, ValueFor and Value pass straight to the dictionary's extension methods and are
        /// split by class and struct constraints; Value returns a nullable struct.
        /// </summary>
        public T GetValue<T>(string key) where T : class => Properties.ValueFor<T>(key);
        public bool ValueFor<T>(string key, out T value) where T : class => Properties.ValueFor<T>(key, out value);
        public T? Value<T>(string key) where T : struct => Properties.Value<T>(key);

        /// <summary>
        /// добавляет параметр
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="value">значение</param>
        public void SetValue(string key, object value)
        {
            lock (_locker)
            {
                Properties.SetValue(key, value);
                // Raised inside the lock, so handlers run while the shared lock is held.
                NotifyPropertyChanged("Properties");
            }
        }

        /// <summary>
        /// удалить параметр
        /// </summary>
        /// <param name="key">ключ</param>
        public void RemoveValue(string key)
        {
            lock (_locker)
            {
                // Notifies only when the dictionary's RemoveValue reports true.
                if (Properties.RemoveValue(key))
                {
                    NotifyPropertyChanged("Properties");
                }
            }
        }

        /// <summary>
        /// любые изменения
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
