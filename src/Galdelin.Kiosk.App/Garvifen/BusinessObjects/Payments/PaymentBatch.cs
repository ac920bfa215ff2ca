/*
 * Groups payments into a batch bound to a financial system id, with an active flag and its list of
 * payments. The private id, flag and system id are serialized as fields, and Payments as a
 * property. Identity is paymentBatchId alone, which ToString, CompareTo, Equals and GetHashCode
 * use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    [DataContract(Name = "PaymentBatch", Namespace = "")]
    public class PaymentBatch : IComparable
    {
        #region data members

        /// <summary>
        /// Ид.
        /// </summary>
        [DataMember]
        private long paymentBatchId;

        /// <summary>
        /// Активен\Закрыт
        /// </summary>
        [DataMember]
        private bool isActive;

        /// <summary>
        /// Ид бекенда
        /// </summary>
        [DataMember]
        private int finSystemId;

        #endregion

		#region Constructors

		/// <summary>
		/// Конструктор
		/// </summary>
		public PaymentBatch(bool isActive, int finSystemId)
        {
            // This is the only constructor. paymentBatchId stays 0 until PaymentBatchId is
            // assigned, so batches created here compare equal to each other until each gets its
            // id.
            this.isActive = isActive;
            this.finSystemId = finSystemId;
            // The list starts empty here, but DataContract deserialization skips constructors, so
            // Payments is null when it is absent from the data.
            this.Payments = new List<Payment>();
        }
        #endregion

		/// <summary>
		/// To String переопределение
		/// </summary>
		public override string ToString()
        {
            return this.paymentBatchId.ToString();
        }

		#region IComparable Members

		/// <summary>
		/// CompareTo реализация
		/// </summary>
		public int CompareTo(object obj)
        {
            if (obj is PaymentBatch)
            {
                var other = obj as PaymentBatch;
                // Orders by batch id; null or any other type throws ArgumentException.
                return this.paymentBatchId.CompareTo(other.paymentBatchId);
            }
            else
                throw new ArgumentException("Object is not a Payment");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var item = obj as PaymentBatch;
            if (item == null)
                return false;

            return this.paymentBatchId == item.paymentBatchId;
        }

        public override int GetHashCode()
        {
            // Keeps the low 32 bits of the 64-bit id, so equal batches always share a hash.
            return (int)PaymentBatchId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ид.
        /// </summary>
        public long PaymentBatchId
        {
            get
            {
                return this.paymentBatchId;
            }
            set
            {
                this.paymentBatchId = value;
            }
        }

        /// <summary>
        /// Активен\Закрыт
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                this.isActive = value;
            }
        }

        public int FinSystemId
        {
            get
            {
                return this.finSystemId;
            }
            set
            {
                this.finSystemId = value;
            }
        }

        /// <summary>
        /// Лист платежей батча
        /// </summary>
        [DataMember]
        public List<Payment> Payments { get; set; }
        #endregion
    }
}
