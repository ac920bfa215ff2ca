/*
 * Describes one input field of a bill form: its value, visibility and editing rules, the on-screen
 * keyboard and three regular-expression masks, and raises PropertyChanged when the value changes
 * so a bound view can refresh. The typed constructor first runs the parameterless one for the
 * visibility defaults, then fills masks and limits for text or number input. InitIsComplete
 * recomputes IsComplete from the current Value and CompleteMask, so it belongs after both are set.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Garvifen.BusinessObjects.Enums;

namespace Garvifen.BusinessObjects.Utilities
{
    [DataContract(Namespace = "")]
    public class UtilityParameter : INotifyPropertyChanged
    {
        private string _value;

        /// <summary>
        /// A type other than Text or Number gets only the parameterless defaults, with masks left
        /// null and MaxChars zero.
        /// </summary>
        public UtilityParameter(UtilityParameterTypes type)
            : this()
        {
            // Text: any characters, up to 128; FullMask matches only when exactly 128 are entered,
            // while CompleteMask and ProcessMask also accept an empty string.
            if (type == UtilityParameterTypes.Text)
            {
                DisplayFormat = String.Empty;
                DisplayPattern = String.Empty;
                FullMask = "^.{128}$";
                CompleteMask = "^.{0,128}$";
                ProcessMask = "^.{0,128}$";
                MaxChars = 128;
                AutoShift = true;
                KeyboardType = KeyboardType.Text;
            }
            // Number: up to six characters, a point and up to two decimals. The leading '.'
            // matches any character, so these masks bound the length and the decimal part, not the
            // digits before the point. CompleteMask accepts '1234.5' and rejects ''; ProcessMask
            // accepts '' so typing can start from empty.
            if (type == UtilityParameterTypes.Number)
            {
                DisplayPattern = String.Empty;
                DisplayFormat = "N2";
                FullMask = @"^.{6}\.\d{2}$";
                CompleteMask = @"^.{1,6}(\.\d{0,2})?$";
                ProcessMask = @"^.{0,6}(\.\d{0,2})?$";
                MaxChars = 10;
                KeyboardType = KeyboardType.Number;
            }
        }
        /// <summary>
        /// DataContractSerializer does not call constructors, so these defaults apply only to
        /// objects built in code; a deserialized instance takes its flags from the data, or false
        /// where a member is absent.
        /// </summary>
        public UtilityParameter()
        {
            IsVisible = false;
            IsReadOnly = true;
            IsComplete = true;
        }

        /// <summary>
        /// Ім'я параметра
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// Параметри комунального платежу
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }

        /// <summary>
        /// Категорія (для порівняння з іншими комунальними платежами)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Category { get; set; }

        /// <summary>
        /// Значення (будь-який тип - виводиться на екран: додається до нього "")
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Value
        {
            get { return _value; }
            set
            {
                // Raises PropertyChanged only on a real change, compared by string value, so
                // assigning the same text again is silent.
                if (this._value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Формула для Value. Назви параметрів передаються в квадратих дужках (можливоть передати Value параметру)
        /// Якщо значення вірне - ([*Name*])==0 -> Value=0.00
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Formula { get; set; }

        /// <summary>
        /// Параметр видимий (можно опустити, якщо - видима)
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Параметр редагувати заборонено (можно опустити - якщо - нема заборони)
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public bool IsReadOnly { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool IsSumToPay { get; set; }

        /// <summary>
        /// Тип клавіатури (Параметр, Номер)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public KeyboardType KeyboardType { get; set; }

        /// <summary>
        /// Маска паттерну на введение всего введенного значения в соответствии с .NET патенной RegEx.
        /// Если не совпадает - выводится предупреждение для указания строки
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string CompleteMask { get; set; }

        /// <summary>
        /// Маска паттерну для виводу результату
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DisplayFormat { get; set; }

        /// <summary>
        /// Маска паттерну для виводу введеного вручну значення (не з джерела даних) в кожен момент ввводу
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DisplayPattern { get; set; }

        /// <summary>
        /// Вказується проміжок значень на вході
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string FullMask { get; set; }

        /// <summary>
        /// Максимально доступна кількість введених символів
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public int MaxChars { get; set; }

        /// <summary>
        /// Маска паттерну на введения посимвольного ввода
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ProcessMask { get; set; }

        /// <summary>
        /// Автоматическое появление алфавита для ввода следующего параметра
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public bool AutoShift { get; set; }

        /// <summary>
        /// Значення локалізації
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string CultureName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// False is omitted on write, and the parameterless constructor starts it at true until
        /// InitIsComplete recalculates it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsComplete { get; set; }

        /// <summary>
        /// Does nothing when no handler is attached, which is always the case while a deserializer
        /// sets Value on a fresh instance.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void InitIsComplete()
        {
            // True only when CompleteMask is non-empty and the value, with null read as empty,
            // matches it. A Number parameter with a null value fails ^.{1,6}(\.\d{0,2})?$, while a
            // Text parameter with a null value passes ^.{0,128}$. An empty mask always gives
            // false, and an invalid pattern makes Regex throw.
            IsComplete = !String.IsNullOrEmpty(CompleteMask) && System.Text.RegularExpressions.Regex.IsMatch(Value ?? String.Empty, CompleteMask);
        }
    }
}
