/*
 * Holds one currency rate for data-contract serialization: an identifier, a name, a date, cash buy
 * and sale prices with their dynamics, and the НБУ rate with its dynamic. DataMember sits on the
 * private fields, so the XML element names are the lowercase field names such as cashBuy, and the
 * properties only pass values through to those fields. ToString shows only the name and the Nbu
 * value.
 */
namespace Garvifen.BusinessObjects.Bigmir
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Курс валюты
    /// </summary>
    [DataContract(Name = "BigmirCurrencyRate", Namespace = "")]
    public class BigmirCurrencyRate
    {
        /// <summary>
        /// Идентификатор валюты
        /// </summary>
        [DataMember]
        private int currencyId;

        /// <summary>
        /// Название валюты
        /// </summary>
        [DataMember]
        private string currencyName;

        /// <summary>
        /// Дата
        /// </summary>
        [DataMember]
        private DateTime date;

        /// <summary>
        /// Покупка
        /// </summary>
        [DataMember]
        private Decimal cashBuy;

        /// <summary>
        /// Динамика покупки
        /// </summary>
        [DataMember]
        private Decimal cashBuyDynamic;

        /// <summary>
        /// Продажа
        /// </summary>
        [DataMember]
        private Decimal cashSale;

        /// <summary>
        /// Динамика продажи
        /// </summary>
        [DataMember]
        private Decimal cashSaleDynamic;

        /// <summary>
        /// НБУ
        /// </summary>
        [DataMember]
        private Decimal nbu;

        /// <summary>
        /// Динамика НБУ
        /// </summary>
        [DataMember]
        private Decimal nbuDynamic;

        /// <summary>
        /// Data-contract deserialization fills the fields straight from the stream without running
        /// a constructor, so this one only serves code that builds the object and then sets
        /// properties.
        /// </summary>
        public BigmirCurrencyRate()
        {
        }

        /// <summary>
        /// Copies each argument into its matching field. Six of the arguments are decimals in a
        /// row, so two swapped arguments still compile and store the wrong rates; keep the buy, buy
        /// dynamic, sale, sale dynamic, nbu, nbu dynamic order.
        /// </summary>
        public BigmirCurrencyRate(int currencyId, string currencyName, DateTime date, decimal cashBuy, decimal cashBuyDynamic, decimal cashSale, decimal cashSaleDynamic, decimal nbu, decimal nbuDynamic)
        {
            // Renaming any of these fields changes the serialized element name and breaks existing
            // payloads, while renaming a property does not.
            this.currencyId = currencyId;
            this.currencyName = currencyName;
            this.date = date;
            this.cashBuy = cashBuy;
            this.cashBuyDynamic = cashBuyDynamic;
            this.cashSale = cashSale;
            this.cashSaleDynamic = cashSaleDynamic;
            this.nbu = nbu;
            this.nbuDynamic = nbuDynamic;
        }

        /// <summary>
        /// Идентификатор валюты
        /// </summary>
        public int CurrencyId
        {
            get { return currencyId; }
            set { currencyId = value; }
        }

        /// <summary>
        /// Название валюты
        /// </summary>
        public string CurrencyName
        {
            get { return currencyName; }
            set { currencyName = value; }
        }

        /// <summary>
        /// Дата
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Покупка
        /// </summary>
        public Decimal CashBuy
        {
            get { return cashBuy; }
            set { cashBuy = value; }
        }

        /// <summary>
        /// Динамика покупки
        /// </summary>
        public Decimal CashBuyDynamic
        {
            get { return cashBuyDynamic; }
            set { cashBuyDynamic = value; }
        }

        /// <summary>
        /// Продажа
        /// </summary>
        public Decimal CashSale
        {
            get { return cashSale; }
            set { cashSale = value; }
        }

        /// <summary>
        /// Динамика продажи
        /// </summary>
        public Decimal CashSaleDynamic
        {
            get { return cashSaleDynamic; }
            set { cashSaleDynamic = value; }
        }

        /// <summary>
        /// НБУ
        /// </summary>
        public Decimal Nbu
        {
            get { return nbu; }
            set { nbu = value; }
        }

        /// <summary>
        /// Динамика НБУ
        /// </summary>
        public Decimal NbuDynamic
        {
            get { return nbuDynamic; }
            set { nbuDynamic = value; }
        }

        /// <summary>
        /// Представление в виде строки
        /// </summary>
        /// <returns>Представление в виде строки</returns>
        public override string ToString()
        {
            // Formats the name and the Nbu value, e.g. CurrencyName "USD" with Nbu 27.5 gives
            // "USD: 27.5"; a null name gives ": 27.5". The cash buy and sale values are left out.
            return string.Format("{0}: {1}", CurrencyName, Nbu);
        }
    }
}
