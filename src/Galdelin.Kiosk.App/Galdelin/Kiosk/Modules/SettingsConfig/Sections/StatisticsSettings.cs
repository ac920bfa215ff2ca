/*
 * Holds the services statistics options: a switch that is off by default and a send interval that
 * starts at 4. Both setters ignore unchanged values and otherwise store the new one and raise
 * PropertyChanged. The name is passed as a string literal, which must stay equal to the property
 * name for bindings to update.
 */
using System.ComponentModel;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    public class StatisticsSettings : INotifyPropertyChanged
    {
        #region Fields
        private bool _enableServicesStatistic;

        /// <summary>
        /// Default 4. Any int is stored as given, including 0 or negatives.
        /// </summary>
        private int _servicesStatisticSendInterval = 4;
        #endregion Fields

        #region Public properties
        public bool EnableServicesStatistic
        {
            get => _enableServicesStatistic;
            set
            {
                if (_enableServicesStatistic == value)
                {
                    return;
                }

                _enableServicesStatistic = value;
                NotifyPropertyChanged("EnableServicesStatistic");
            }
        }

        public int ServicesStatisticSendInterval
        {
            get => _servicesStatisticSendInterval;
            set
            {
                if (_servicesStatisticSendInterval == value)
                {
                    return;
                }

                _servicesStatisticSendInterval = value;
                NotifyPropertyChanged("ServicesStatisticSendInterval");
            }
        }
        #endregion Public properties

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
