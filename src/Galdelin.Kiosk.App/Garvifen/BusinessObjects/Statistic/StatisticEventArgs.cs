/*
 * Event data for one statistic value, tied to a statistic type and an object.
 */
using System;

namespace Garvifen.BusinessObjects.Statistic
{
    public class StatisticEventArgs : System.EventArgs
    {
        public int TypeID { get; set; }

        public int AuthorID { get; set; }

        public int? ObjectID { get; set; }

        public decimal Value { get; set; }

        /// <summary>
        /// AuthorID is not set here and stays 0 until assigned. ObjectID is never null after this
        /// constructor.
        /// </summary>
        public StatisticEventArgs(int typeID, int objectID, decimal value)
        {
            TypeID = typeID;
            ObjectID = objectID;
            Value = value;
        }
    }
}
