/*
 * Phone number input that adds a mask and a codes string.
 */
using System.ComponentModel;

namespace Interfaces.UI.Interfaces
{
    public interface IPhoneInput : IBaseInput, INotifyPropertyChanged
    {
        string Mask { get; set; }

        string Codes { get; set; }
    }
}
