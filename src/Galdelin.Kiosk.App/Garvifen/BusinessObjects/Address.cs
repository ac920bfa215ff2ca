/*
 * Describes a server address a kiosk can use: id, name, URI, service type, DNS identity, priority,
 * optional reachability and a connect-after value. Most members have private setters and are
 * filled by chained constructors. The full constructor parses the URI string, then sets the
 * identity fields, then reachability. Every property except UriString is a data member, so the
 * data contract serializer sets even the private ones.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// An address an instance can be accessed by
    /// </summary>
    [DataContract(Name = "Address", Namespace = "")]
    public class Address
    {
        /// <summary>
        /// Leaves Uri null, so UriString's getter throws NullReferenceException until a URI is
        /// assigned.
        /// </summary>
        public Address() { }

        /// <summary>
        /// Create a new Address object
        /// </summary>
        /// <param name="uri">The URI that points to the instance.</param>
        public Address(Uri uri)
        {
            // Only the URI is set here; the other members keep their defaults.
            this.Uri = uri;
        }

        /// <summary>
        /// Create a new Address object
        /// </summary>
        public Address(long id, string name, string uri, ServiceTypes type, string dnsIdentity, int priority, int? connectAfter)
            : this(new Uri(uri))
        {
            // The chained call has already parsed uri by this point. A null string throws
            // ArgumentNullException, and a relative or malformed one throws UriFormatException,
            // before any field below is set.
            Id = id;
            Name = name;
            Type = type;
            DnsIdentity = dnsIdentity;
            Priority = priority;
            ConnectAfter = connectAfter;
        }

        /// <summary>
        /// Create a new Address object
        /// </summary>
        public Address(long id, string name, string uri, ServiceTypes type, bool? reachable, string dnsIdentity, int priority, int? connectAfter)
            : this(id, name, uri, type, dnsIdentity, priority, connectAfter)
        {
            // Reachable is the only addition over the seven-argument constructor. Unlike the
            // values set before it, it stays publicly settable afterwards.
            Reachable = reachable;
        }

        /// <summary>
        /// Idkey
        /// </summary>
        [DataMember]
        public long Id { get; private set; }

        /// <summary>
        /// name.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// URI
        /// </summary>
        [DataMember]
        public Uri Uri { get; private set; }

        /// <summary>
        /// Type
        /// </summary>
        [DataMember]
        public ServiceTypes Type { get; private set; }
        /// <summary>
        /// Доступность сервера
        /// </summary>
        [DataMember]
        public bool? Reachable { get; set; }
      

        /// <summary>
        /// Dns Identity
        /// </summary>
        [DataMember]
        public string DnsIdentity { get; private set; }

        /// <summary>
        /// The priority.
        /// </summary>
        [DataMember]
        public int Priority { get; private set; }

        /// <summary>
        /// Not a data member, so it is never serialized. The getter returns Uri.AbsoluteUri, which
        /// the Uri class normalizes, for example lowercasing the scheme and host and dropping a
        /// default port. The setter parses a new Uri with the same exceptions as the constructor
        /// and is the only public way to replace Uri.
        /// </summary>
        public string UriString { get { return Uri.AbsoluteUri; } set { Uri = new Uri(value); } }

        /// <summary>
        /// Connect after
        /// </summary>
        [DataMember]
        public int? ConnectAfter { get; set; }
    }
}
