/*
 * A payment method with an id, a name and an active flag. Equals and GetHashCode use PayMethodId
 * alone, while CompareTo orders by PayMethodName. Sorting and identity therefore follow different
 * members: two methods with the same name sort together yet stay unequal if their ids differ.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Метод оплаты
    /// </summary>
    [DataContract(Name = "PayMethod", Namespace = "")]
    public class PayMethod : IComparable
    {
        /// <summary>
        /// Идентификатор записи
        /// </summary>
        [DataMember]
        public int PayMethodId { get; set; }

        /// <summary>
        /// Наименоване
        /// </summary>
        [DataMember]
        public string PayMethodName { get; set; }

        /// <summary>
        /// Neither constructor sets IsActive, so it starts false.
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PayMethod() { }

        /// <summary>
        /// Конструирует объект
        /// </summary>
        /// <param name="payMethodId">Идентификатор записи</param>
        /// <param name="payMethodName">Наименоване</param>
        public PayMethod(int payMethodId, string payMethodName)
        {
            this.PayMethodId = payMethodId;
            this.PayMethodName = payMethodName;
        }

        /// <summary>
        /// Переопределяем Equals чтобы сравнивать PaymentMethod
        /// по значению, не по ссылке
        /// </summary>
        /// <param name="obj">Объект для сравнения</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null)
            {
                return false;
            }
            PayMethod p = obj as PayMethod;
            if (p == null)
            {
                return false;
            }
            // Name and IsActive are ignored, so a renamed or deactivated copy still equals the
            // original.
            return this.PayMethodId == p.PayMethodId;
        }
        /// <summary>
        /// Переопределяем GetHashCode чтобы сравнивать 
        /// PaymentMethod по значению, не по ссылке
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The id itself serves as the hash, matching Equals.
            return this.PayMethodId;
        }

        public int CompareTo(object obj)
        {
            if (obj is PayMethod)
            {
                PayMethod payMethod = obj as PayMethod;
                // Ordinal comparison puts uppercase letters before lowercase, and a null name
                // sorts before any other name. A non-PayMethod argument throws ArgumentException.
                return string.Compare(this.PayMethodName, payMethod.PayMethodName, StringComparison.Ordinal);
            }
            throw new ArgumentException("Object is not a PayMethod");
        }

        public override string ToString()
        {
            // Returns the name as stored, which may be null.
            return PayMethodName;
        }
    }
}
