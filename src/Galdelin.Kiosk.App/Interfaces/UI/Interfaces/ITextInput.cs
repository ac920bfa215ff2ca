/*
 * Masked text input with masks for full, complete and in-progress text, plus a display pattern,
 * auto shift, the unmasked text, a public key and a culture.
 */
using System.ComponentModel;
using System.Globalization;

namespace Interfaces.UI.Interfaces
{
    public interface ITextInput : IBaseInput, INotifyPropertyChanged
    {
        string FullMask { get; set; }
        string CompleteMask { get; set; }
        string ProcessMask { get; set; }
        string DisplayPattern { get; set; }
        bool AutoShift { get; set; }
        string UnmaskedText { get; }
        string PublicKeyToCrypt { get; }
        CultureInfo Culture { get; }
    }
}
