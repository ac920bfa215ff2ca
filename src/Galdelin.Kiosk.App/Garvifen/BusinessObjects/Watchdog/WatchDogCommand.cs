/*
 * Holds one remote command addressed to a kiosk, with its schedule, confirmation times, outcome
 * and raw arguments, in a form DataContractSerializer can write and read. The state lives in
 * private fields marked as data members, so the serialized names are the field names, and the
 * public properties are plain accessors over them. The constructors set only the identifiers and
 * the two schedule times; everything else is filled through properties afterwards. Arguments
 * travel as one delimited string and are split into a dictionary only when ParsedRawArgs is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Watchdog
{
    [DataContract(Namespace = "")]
    public class WatchDogCommand
    {
        /// <summary>
        /// Always emitted, even when zero, because EmitDefaultValue is left at its default; the
        /// same holds for the kiosk, operator and command id fields.
        /// </summary>
        [DataMember]
        private long _watchDogCommandId;
        /// <summary>
        /// Ид кіоска
        /// </summary>
        [DataMember]
        private int _kioskId;
        /// <summary>
        /// Ид оператора
        /// </summary>
        [DataMember]
        private decimal _userId;
        /// <summary>
        /// Ід команди
        /// </summary>
        [DataMember]
        private int _commandId;
        /// <summary>
        /// Дата створення команди
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime _creationTime;
        /// <summary>
        /// Дата виконання команди
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime _executionTime;
        /// <summary>
        /// Дата отримання підтвердження
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _receivedTime;
        /// <summary>
        /// Дата виконання команди підтвердження
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _executedTime;
        /// <summary>
        /// Чи виконувалась успішно
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private bool? _executeSuccess;
        /// <summary>
        /// ключі і значення роздільників ';'
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string _args;

        /// <summary>
        /// Опис проблеми
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string _errorMessage;

        /// <summary>
        /// No EmitDefaultValue setting, so a null value is still written as an explicit nil element
        /// rather than omitted.
        /// </summary>
        [DataMember]
        private string _extendedData;

        public WatchDogCommand()
        {
        }

        /// <summary>
        /// Takes the command record id as int and widens it into the long field; operator id,
        /// arguments, confirmation times, outcome and extended data stay at their defaults.
        /// </summary>
        public WatchDogCommand(int watchDogCommandId, int kioskId, int commandId, DateTime creationTime, DateTime executionTime)
            : this()
        {
            _watchDogCommandId = watchDogCommandId;
            _commandId = commandId;
            _kioskId = kioskId;
            _creationTime = creationTime;
            _executionTime = executionTime;
        }

        /// <param name="args">ключі і значення роздільників ';'</param>
        public WatchDogCommand(int watchDogCommandId, int kioskId, int commandId, DateTime creationTime, DateTime executionTime, string args)
            : this(watchDogCommandId, kioskId, commandId, creationTime, executionTime)
        {
            // Stored unparsed; a malformed string only fails later, when ParsedRawArgs is read.
            _args = args;
        }

        public long WatchDogCommandId
        {
            get { return _watchDogCommandId; }
            set { _watchDogCommandId = value; }
        }

        public int KioskID
        {
            get { return _kioskId; }
            set { _kioskId = value; }
        }

        public int CommandID
        {
            get { return _commandId; }
            set { _commandId = value; }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
            set { _creationTime = value; }
        }

        public DateTime ExecutionTime
        {
            get { return _executionTime; }
            set { _executionTime = value; }
        }

        public DateTime? ReceivedTime
        {
            get { return _receivedTime; }
            set { _receivedTime = value; }
        }

        public DateTime? ExecutedTime
        {
            get { return _executedTime; }
            set { _executedTime = value; }
        }

        public bool? ExecutedSuccess
        {
            get { return _executeSuccess; }
            set { _executeSuccess = value; }
        }
        /// <summary>
        ///    ключі і значення роздільників ';'
        /// </summary>
        public string RawArgs
        {
            get { return _args; }
            set { _args = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public string ExtendedData
        {
            get { return _extendedData; }
            set { _extendedData = value; }
        }

        /// <summary>
        /// Ід оператора
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal UserId { get { return _userId; } set { _userId = value; } }

        /// <summary>
        /// Відправлена інформація про статус команд
        /// </summary>
        [IgnoreDataMember]
        public bool IsStatusSended { get; set; }

        /// <summary>
        /// Повертає параметри команди розпихає по словнику.
        /// Формат параметрів <Key>=<Value>;<Key>=<Value>
        /// </summary>
        public Dictionary<string, string> ParsedRawArgs
        {
            // Rebuilds the dictionary on every read, so repeated reads parse RawArgs again and
            // changes to the returned dictionary are not written back.
            get
            {
                // A null RawArgs yields an empty dictionary; empty segments such as the one after
                // a trailing ';' are dropped, but a whitespace-only segment is kept and later
                // fails the pair check.
                var args = (RawArgs != null ? RawArgs.Split(';', StringSplitOptions.RemoveEmptyEntries) : new string[0]);
                var parsedArgs = new Dictionary<string, string>();

                foreach (var arg in args)
                {
                    // Empty pieces are dropped here too, so exactly two non-empty parts are
                    // required: 'a = 1' gives key a and value 1, while 'a=', '=1' and 'a=1=2' each
                    // throw.
                    var keyValue = arg.Split('=', StringSplitOptions.RemoveEmptyEntries);
                    if (keyValue.Length != 2)
                        throw new Exception($"Форат пари аргументів повинен бути <ArgsKey>=<Value>;");

                    var key = keyValue[0].Trim();
                    var value = keyValue[1].Trim();

                    // Keys are compared case-sensitively after trimming, and a repeated key keeps
                    // the last value: 'a=1;a=2' gives a=2.
                    if (parsedArgs.ContainsKey(key))
                        parsedArgs[key] = value;
                    else
                        parsedArgs.Add(key, value);
                }

                return parsedArgs;
            }
        }

        public override string ToString()
        {
            // Prints CommandID rather than WatchDogCommandId, with the two schedule times in the
            // current culture's format.
            return string.Format("ID: {0}, дата створення: {1}, дата викоання: {2}, аргументи: [{3}]", CommandID, CreationTime, ExecutionTime, RawArgs);
        }
    }
}
