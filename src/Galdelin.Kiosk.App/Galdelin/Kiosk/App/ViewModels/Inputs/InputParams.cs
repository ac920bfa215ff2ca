/*
 * A settings bag that KeyboardInputVM.SetInputParams copies field by field onto a RegexInput. A
 * null Placeholder or UseDot lets the RegexInput passed to that call supply its own value. The
 * other fields are copied as they are.
 */
using Galdelin.Kiosk.Common.Annotations;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Galdelin.Kiosk.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace  Galdelin.Kiosk.App.ViewModels.Inputs
{
    public class InputParams
    {
        public KeyboardType KeyboardType { get; set; }

        public string ProcessMask { get; set; }

        public string CompleteMask { get; set; }

        public string FullMask { get; set; }

        public string DisplayPattern { get; set; }

        public string HeaderText { get; set; }

        public int? HeaderUid { get; set; }

        public string Placeholder { get; set; }

        public KeyboardLanguage Language { get; set; }

        public bool? UseDot { get; set; }

        /// <summary>
        /// Raises PropertyChanged with the caller's member name, which CallerMemberName fills in
        /// when no name is given.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
