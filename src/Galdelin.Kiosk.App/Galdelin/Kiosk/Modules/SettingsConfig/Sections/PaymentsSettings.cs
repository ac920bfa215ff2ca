/*
 * Holds two payment options: whether undelivered payments are sent before validation, on by
 * default, and the payment signing key size, 2048 by default. The class is marked Serializable.
 * Both setters skip unchanged values and otherwise store the new value and raise PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    [Serializable]
    public class PaymentsSettings : INotifyPropertyChanged
    {
        #region Fields
        private bool _needToSendUndeliveredPaymentsBeforeValidation = true;

        private int _paymentSignKeySize = 2048;
        #endregion Fields
        #region Public properties
        public bool NeedToSendUndeliveredPaymentsBeforeValidation
        {
            get => _needToSendUndeliveredPaymentsBeforeValidation;
            set
            {
                if (_needToSendUndeliveredPaymentsBeforeValidation == value)
                {
                    return;
                }

                _needToSendUndeliveredPaymentsBeforeValidation = value;
                NotifyPropertyChanged("NeedToSendUndeliveredPaymentsBeforeValidation");
            }
        }

        /// <summary>
        /// Any int is stored as given. The only check is the equality guard, so 0 or a negative
        /// value is kept and announced like any other.
        /// </summary>
        public int PaymentSignKeySize
        {
            get => _paymentSignKeySize;
            set
            {
                if (_paymentSignKeySize == value)
                {
                    return;
                }

                _paymentSignKeySize = value;
                NotifyPropertyChanged("PaymentSignKeySize");
            }
        }
        #endregion Public properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private and non-virtual here, unlike the other sections, so a derived class can neither
        /// override nor call it.
        /// </summary>
        private void NotifyPropertyChanged(string nameValue)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameValue));
        }
    }
}
