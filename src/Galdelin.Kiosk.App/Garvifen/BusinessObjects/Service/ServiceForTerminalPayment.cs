/*
 * Holds the id, name, picture location, group and financial system of a service for receipt
 * printing on a terminal. Both identity and ordering come from the id. Url builds the picture
 * address from a fixed base address.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Реквезиты для печати чека от пренадлежности к поставщику услуги
    /// </summary>
    [DataContract(Name = "ServiceForTerminalPayment", Namespace = "")]
    public class ServiceForTerminalPayment : IComparable
    {

        /// <summary>
        /// Fields with no modifier are private, and as contract members they serialize under these
        /// names.
        /// </summary>
        [DataMember]
        int serviceId;
        [DataMember]
        string serviceName;
        [DataMember]
        string multimediaCatalog;
        [DataMember]
        string multimediaName;
        [DataMember]
        ServicesGroup group;
        [DataMember]
        FinSystems finSystem;

        private const string ServerUrl = "http://download.paydesk.example/images";

        public override string ToString()
        {
            return ServiceName;
        }

        #region IComparable Members

        /// <summary>
        /// Orders by id against either another ServiceForTerminalPayment or a Service. Null or any
        /// other object throws ArgumentException.
        /// </summary>
        public int CompareTo(Object obj) 
        {
            if (obj is ServiceForTerminalPayment other)
                return serviceId.CompareTo(other.ServiceId);

            Service s = obj as Service;
            if (s == null)
                throw new ArgumentException("Object is not a Service");

            return serviceId.CompareTo(s.ServiceID);
        }
        #endregion

        public override int GetHashCode()
        {
            return serviceId.GetHashCode();
        }

        /// <summary>
        /// Only another ServiceForTerminalPayment can be equal. A Service with the same id compares
        /// as 0 in CompareTo but is not equal here.
        /// </summary>
        public override bool Equals(object obj)
        {

            ServiceForTerminalPayment lhs = obj as ServiceForTerminalPayment;
            if (lhs == null) return false;
            return (serviceId == lhs.serviceId);
        }

        public int ServiceId { get { return serviceId; } set { serviceId = value; } }

        public string ServiceName { get { return serviceName; } set { serviceName = value; } }

        public string MultimediaCatalog { get { return multimediaCatalog; } set { multimediaCatalog = value; } }

        public string MultimediaName { get { return multimediaName; } set { multimediaName = value; } }
        
        /// <summary>
        /// Appends the catalog directly to the base with no separator, then a slash and the name.
        /// For example, catalog "/svc" and name "a.png" give the base followed by "/svc/a.png";
        /// null parts add nothing.
        /// </summary>
        public string Url { get { return ServerUrl + multimediaCatalog + "/" + multimediaName; } }

        /// <summary>
        /// Группа услуги
        /// </summary>
        public ServicesGroup Group { get { return group; } set { group = value; } }

        /// <summary>
        /// Финсистема услуги
        /// </summary>
        public FinSystems FinSystem { get { return finSystem; } set { finSystem = value; } }
    }
}
