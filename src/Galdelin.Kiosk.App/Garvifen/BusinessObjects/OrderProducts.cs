/*
 * Describes one order's products for a service and payment: names, cost and amount paid, switches
 * for selection, editing and hiding parts of the display, plus variables, products and commission
 * overrides.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvifen.BusinessObjects
{
    public class OrderProducts
    {
        public int ServiceId { get; set; }

        public long PayId { get; set; }

        public string Name { get; set; }

        public string NameDescription { get; set; }

        public decimal? Cost { get; set; }

        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Uses lifted decimal arithmetic: a null Cost gives null, otherwise e.g. Cost 150 and
        /// PaidAmount 40 give 110, and the result goes negative when more has been paid than the
        /// cost.
        /// </summary>
        public decimal? Amount => Cost - PaidAmount;

        public string PropsStr { get; set; }

        public bool IsSelected { get; set; }

        public bool AllowSelection { get; set; }

        public bool AllowEdit { get; set; }

        public bool ProhibitEditingOnMultipleServicesPage { get; set; }

        public bool SkipOrdersProducts { get; set; }

        public bool ConvertProductsToServices { get; set; }

        public bool UseRadioButtonToSelect { get; set; }

        public bool HideNameLabel { get; set; }

        public bool HidePaidAmount { get; set; }

        public bool HideSumLabel { get; set; }

        public bool HideTotalOrdersCount { get; set; }

        public bool HideTotalSum { get; set; }

        public bool RecalculateCost { get; set; }

        public IEnumerable<Variable> Variables { get; set; }

        /// <summary>
        /// With XmlSerializer each item is written as a Product element, and each commission below
        /// as a Commission element.
        /// </summary>
        [XmlArrayItem("Product")]
        public IEnumerable<Product> Products { get; set; }

        [XmlArrayItem("Commission")]
        public IList<Commission> CommissionsOverride { get; set; }
    }
}
