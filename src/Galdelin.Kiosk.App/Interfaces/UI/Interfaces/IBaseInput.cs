/*
 * On-screen input field that edits its text one piece at a time and notifies on change, with a
 * length limit, a keyboard type and a highlight.
 */
using System.ComponentModel;
using Garvifen.BusinessObjects.Enums;

namespace Interfaces.UI.Interfaces
{
    public interface IBaseInput : INotifyPropertyChanged
    {
        int? MaxChars { get; set; }
        
        string Text { get; set; }

        object Tag { get; set; }

        bool IsEmpty { get; }

        string Name { get; set; }

        bool IsComplete { get; }

        KeyboardType InputType { get; set; }

        void Add(string value);

        void ClearLast();

        void ClearAll();

        void SetHighlight(bool value);
    }
}
