/*
 * Carries financial monitoring data for a payment check: a common recipient category code, the
 * payment maximum for that category and the count of payments in it. The data-contract members are
 * the fields, so serialized names are the field names. Zero or null values are omitted.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Аргументы для ФинМона
    /// </summary>
    [DataContract (Name = "FinMonValidateArgs", Namespace = "")]
    public class FinMonValidateArgs  
    {
        [DataMember(EmitDefaultValue = false)]
        private int commonCategoryId;
        /// <summary>Код категории</summary>
        /// <remarks>Общий код категории получателей</remarks>
        public int CommonCategoryId
        {
            get { return commonCategoryId; }
            set { commonCategoryId = value; }
        }
        /// <summary>
        /// Unlike the other two, this field is public, so callers can set it directly as well as
        /// through the property.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal payMaxForCommonCatrgory;
        /// <summary>Сумма платежа</summary>  
        /// <remarks>Максимальная сумма платежа для Общего кода категории</remarks>
        public decimal PayMaxForCommonCatrgory
        {
            get { return payMaxForCommonCatrgory; }
            set { payMaxForCommonCatrgory = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        private int? fMPaymentsCount;
        /// <summary>Количество платежей</summary>
        /// <remarks>Количество платежей, по текущей категории</remarks>
        public int? FMPaymentsCount
        {
            get { return fMPaymentsCount;}
            set { fMPaymentsCount = value; }
        }
    }
}
