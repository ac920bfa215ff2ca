/*
 * Holds a single service menu option: whether leaving the service menu is confirmed through a
 * pop-up, which starts false. Its setter raises PropertyChanged only when the value actually
 * changes, naming the property with nameof.
 */
using System.ComponentModel;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    public class ServiceMenuSettings : INotifyPropertyChanged
    {
        #region Fields
        private bool _usePopUpForConfirmExitFromServiceMenu;
        #endregion Fields

        #region public properties
        public bool UsePopUpForConfirmExitFromServiceMenu
        {
            get => _usePopUpForConfirmExitFromServiceMenu;
            set
            {
                if (_usePopUpForConfirmExitFromServiceMenu != value)
                {
                    _usePopUpForConfirmExitFromServiceMenu = value;
                    NotifyPropertyChanged(nameof(UsePopUpForConfirmExitFromServiceMenu));
                }
            }
        }
        #endregion public properties

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The local copy lets the null check and the call use the same delegate, even if the
            // last subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
