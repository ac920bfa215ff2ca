/*
 * Holds one entry of a payment batch: its own id, the batch id, service id, amount, a free-form
 * data string and a registration date. The private fields carry DataMember and are serialized
 * under their own names, with plain property wrappers. Equality, ordering and ToString use
 * PaymentBatchDataId.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    [DataContract(Name = "PaymentBatchData", Namespace = "")]
    public class PaymentBatchData : IComparable
    {
        /// <summary>
        /// Leaves every field at its default: ids and amount are 0, data is null and the date is
        /// DateTime.MinValue.
        /// </summary>
        public PaymentBatchData()
        {
        }

        /// <summary>
        /// Copies all six values as given, with no range or null checks.
        /// </summary>
        public PaymentBatchData(long paymentBatchDataId, long paymentBatchId, int servId, decimal amount, string data, DateTime regDate)
        {
            this._paymentBatchDataId = paymentBatchDataId;
            this._paymentBatchId = paymentBatchId;
            this._servId = servId;
            this._amount = amount;
            this._data = data;
            this._regDate = regDate;
        }

        public override string ToString()
        {
            return this.PaymentBatchDataId.ToString();
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj is PaymentBatchData)
            {
                var other = obj as PaymentBatchData;
                // Orders by entry id; null or any other type throws ArgumentException.
                return this.PaymentBatchDataId.CompareTo(other.PaymentBatchDataId);
            }
            else
                throw new ArgumentException("Object is not a Payment");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var item = obj as PaymentBatchData;
            if (item == null)
                return false;

            // Two entries are equal when their entry ids match, whatever batch, service or amount
            // they hold.
            return this.PaymentBatchDataId == item.PaymentBatchDataId;
        }

        public override int GetHashCode()
        {
            return PaymentBatchDataId.GetHashCode();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ид.
        /// </summary>
        [DataMember]
        private long _paymentBatchDataId;

        /// <summary>
        /// Ид.
        /// </summary>
        [DataMember]
        private long _paymentBatchId;

        /// <summary>
        /// Ид услуги
        /// </summary>
        [DataMember]
        private int _servId;

        /// <summary>
        /// Сумма
        /// </summary>
        [DataMember]
        private decimal _amount;

        /// <summary>
        /// Данные
        /// </summary>
        [DataMember]
        private string _data;

        /// <summary>
        /// Дата добавления
        /// </summary>
        [DataMember]
        private DateTime _regDate;

        /// <summary>
        /// The setter writes the field directly, so changing the id changes equality and ordering
        /// for an entry already stored in a collection.
        /// </summary>
        public long PaymentBatchDataId
        {
            get { return this._paymentBatchDataId; }
            set { this._paymentBatchDataId = value; }
        }

        public long PaymentBatchId
        {
            get { return this._paymentBatchId; }
            set { this._paymentBatchId = value; }
        }

        public int ServId
        {
            get { return this._servId; }
            set { this._servId = value; }
        }

        public decimal Amount
        {
            get { return this._amount; }
            set { this._amount = value; }
        }

        /// <summary>
        /// The data string is kept as is; nothing here parses or validates it.
        /// </summary>
        public string Data
        {
            get { return this._data; }
            set { this._data = value; }
        }

        public DateTime RegDate
        {
            get { return this._regDate; }
            set { this._regDate = value; }
        }
        #endregion
    }
}
