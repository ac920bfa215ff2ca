/*
 * Represents one back-office task entry: task id, task type and status names, payment and kiosk
 * ids, user and merchant names, error text, registration date, cash amount, FlashpayId, and
 * service id and name. Every field is a data member written under its underscored field name, such
 * as _taskId. Equality and ordering rely on the task id alone, and ToString shows the task type
 * name. Copy gives an independent clone because no field holds a mutable reference.
 */
using System;

namespace Garvifen.BusinessObjects
{
    [System.Runtime.Serialization.DataContract(Name = "TasksList", Namespace = "")]
    public class TasksList: IComparable
    {
        [System.Runtime.Serialization.DataMember]
        private decimal? _taskId;
        [System.Runtime.Serialization.DataMember]
        private string _taskTypeName;
        [System.Runtime.Serialization.DataMember]
        private string _taskStatusName;
        [System.Runtime.Serialization.DataMember]
        private long? _payId;
        [System.Runtime.Serialization.DataMember]
        private int? _kioskId;
        [System.Runtime.Serialization.DataMember]
        private string _userName;
        [System.Runtime.Serialization.DataMember]
        private string _merchantName;
        [System.Runtime.Serialization.DataMember]
        private string _errorMessage;
        [System.Runtime.Serialization.DataMember]
        private DateTime? _regDate;
        /// <summary>
        /// Serialized as _cashAmount rather than the public name CashAmount, so renaming the field
        /// changes the wire contract.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private decimal? _cashAmount;
        [System.Runtime.Serialization.DataMember]
        private string _flashpayId;
        [System.Runtime.Serialization.DataMember]
        private int? _servId;
        [System.Runtime.Serialization.DataMember]
        private string _servName;
        public TasksList()
        {
        }

        /// <summary>
        /// Takes all thirteen values by position in field order; every parameter is nullable or a
        /// string, so any of them may be null.
        /// </summary>
        public TasksList(
            decimal? taskId,
            string taskTypeName,
            string taskStatusName,
            long? payId,
            int? kioskId,
            string userName,
            string merchantName,
            string errorMessage,
            DateTime? regDate,
            decimal? cashAmount,
            string flashpayId,
            int? servId, 
            string servName)
        {
            _taskId = taskId;
            _taskTypeName = taskTypeName;
            _taskStatusName = taskStatusName;
            _payId = payId;
            _kioskId = kioskId;
            _userName = userName;
            _merchantName = merchantName;
            _errorMessage = errorMessage;
            _regDate = regDate;
            _cashAmount = cashAmount;
            _flashpayId = flashpayId;
            _servId = servId;
            _servName = servName;
        }
        /// <summary>
        /// Returns the task type name, which may be null.
        /// </summary>
        public override string ToString()
        {
            return this._taskTypeName;
        }

        /// <summary>
        /// Sorts by task id numerically, so 4 comes before 12. A null id sorts before any other id,
        /// and any argument that is not a TasksList, null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is TasksList)
            {
                TasksList c = obj as TasksList;
                if (!this._taskId.HasValue || !c._taskId.HasValue)
                    return this._taskId.HasValue.CompareTo(c._taskId.HasValue);

                // The nullable c._taskId is boxed to a decimal for decimal.CompareTo(object); it
                // is never null here because the check above has already returned.
                return _taskId.Value.CompareTo(c._taskId);
            }
            else
                throw new ArgumentException("Object is not a TasksList");
        }

        public override int GetHashCode()
        {
            return _taskId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            TasksList c = obj as TasksList;
            if (c == null) return false;
            // Compares only _taskId as nullable decimals, so two tasks without ids are equal, and
            // differences in type, status or amount do not matter.
            return this._taskId == c._taskId;
        }

        public TasksList Copy()
        {
            // Shallow clone; because the fields are value types and immutable strings, changing
            // the copy never affects the original.
            return MemberwiseClone() as TasksList;
        }

        public string TaskTypeName
        {
            get { return _taskTypeName; }
            set { _taskTypeName = value; }
        }

        public decimal? TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }

        public decimal? CashAmount 
        {
            get { return _cashAmount; }
            set { _cashAmount = value; }
        }

        public string TaskStatusName
        {
            get { return _taskStatusName; }
            set { _taskStatusName = value; }
        }

        public long? PayId
        {
            get { return _payId; }
            set { _payId = value; }
        }

        public int? KioskId
        {
            get { return _kioskId; }
            set { _kioskId = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string MerchantName
        {
            get { return _merchantName; }
            set { _merchantName = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public DateTime? RegDate
        {
            get { return _regDate; }
            set { _regDate = value; }
        }

        public string FlashpayId
        {
            get { return _flashpayId; }
            set { _flashpayId = value; }
        }

        public int? ServId 
        {
            get { return _servId; }
            set { _servId = value; }
        }

        public string ServName 
        {
            get { return _servName; }
            set { _servName = value; }
        }
    }
}
