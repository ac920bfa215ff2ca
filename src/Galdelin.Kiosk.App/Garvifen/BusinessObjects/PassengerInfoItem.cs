/*
 * Holds one passenger's ticket details and raises PropertyChanged whenever a property actually
 * changes, so listeners such as data-bound views can refresh. It can be filled property by
 * property or from an XML node, where the constructor reads short name, birthday, student ticket,
 * ISIC number and cost through DispatcherCommon.GetNodeValue. Item number, first and last name and
 * discount name are never read from XML and must be set separately.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace Garvifen.BusinessObjects
{
    public class PassengerInfoItem : INotifyPropertyChanged
    {
        private int itemNumber;
        private string dateBirthday;
        private string numberStudentTicket;
        private string numberISIC;
        private string firstName;
        private string lastName;
        private string shortName;
        private string discountShortName;
        private decimal ticketCost;

        public int ItemNumber
        {
            get => itemNumber;

            set
            {
                // Each setter returns early when the value is unchanged, so PropertyChanged fires
                // only on real changes; the string setters compare by ordinal value.
                if (itemNumber == value)
                    return;

                itemNumber = value;
                NotifyPropertyChanged(nameof(ItemNumber));
            }
        }

        public string DateBirthday
        {
            get => dateBirthday;

            set
            {
                if (dateBirthday == value)
                    return;

                dateBirthday = value;
                NotifyPropertyChanged(nameof(DateBirthday));
            }
        }

        public string NumberStudentTicket
        {
            get => numberStudentTicket;

            set
            {
                if (numberStudentTicket == value)
                    return;

                numberStudentTicket = value;
                NotifyPropertyChanged(nameof(NumberStudentTicket));
            }
        }

        public string NumberISIC
        {
            get => numberISIC;

            set
            {
                if (numberISIC == value)
                    return;

                numberISIC = value;
                NotifyPropertyChanged(nameof(NumberISIC));
            }
        }

        public string FirstName
        {
            get => firstName;

            set
            {
                if (firstName == value)
                    return;

                firstName = value;
                NotifyPropertyChanged(nameof(FirstName));
            }
        }

        public string LastName
        {
            get => lastName;

            set
            {
                if (lastName == value)
                    return;

                lastName = value;
                NotifyPropertyChanged(nameof(LastName));
            }
        }

        public string ShortName
        {
            get => shortName;

            set
            {
                if (shortName == value)
                    return;

                shortName = value;
                NotifyPropertyChanged(nameof(ShortName));
            }
        }

        public string DiscountShortName
        {
            get => discountShortName;

            set
            {
                if (discountShortName == value)
                    return;

                discountShortName = value;
                NotifyPropertyChanged(nameof(DiscountShortName));
            }
        }

        public decimal TicketCost
        {
            get => ticketCost;

            set
            {
                if (ticketCost == value)
                    return;

                ticketCost = value;
                NotifyPropertyChanged(nameof(TicketCost));
            }
        }

        public PassengerInfoItem() { }

        /// <summary>
        /// Child element names are resolved as XPath relative to node; a missing element or a null
        /// node leaves that property as an empty string. No handler can be attached yet, so these
        /// assignments raise no events.
        /// </summary>
        public PassengerInfoItem(XmlNode node)
        {
            ShortName = DispatcherCommon.GetNodeValue(node, "SHORT_NAME");
            DateBirthday = DispatcherCommon.GetNodeValue(node, "PASSENGER_BIRTHDAY");
            NumberStudentTicket = DispatcherCommon.GetNodeValue(node, "PASSENGER_STUDENT_TICKET");
            NumberISIC = DispatcherCommon.GetNodeValue(node, "PASSENGER_ISIC_NUMBER");
            // Turns a comma decimal separator into a dot before invariant parsing, e.g. "12,50"
            // becomes 12.50. A missing COST gives an empty string and decimal.Parse throws
            // FormatException, as does text with both separators such as "1,234.50", which becomes
            // "1.234.50".
            var price = DispatcherCommon.GetNodeValue(node, "COST").Replace(",", ".");
            TicketCost = decimal.Parse(price, System.Globalization.CultureInfo.InvariantCulture);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
