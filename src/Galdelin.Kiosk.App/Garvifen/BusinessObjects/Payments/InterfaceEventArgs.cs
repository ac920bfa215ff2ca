/*
 * Event arguments that carry the id of the terminal on which a payment is being set up; the id is
 * set in the constructor and stays writable afterwards.
 */
using System;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Интерфейс для формирования счета
    /// под терминал
    /// </summary>
    public class InterfaceEventArgs : EventArgs 
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="currentPointID">ID терминала, на калором инициализируется платеж</param> 
        public InterfaceEventArgs(int currentPointID)
        {
            CurrentPointID = currentPointID;  
        }

        /// <summary>
        /// ID терминала, на калором инициализируется платеж
        /// </summary>
        public int CurrentPointID
        {
            get;
            set; 
        }
    }
}
