/*
 * Attribute for fields, properties and parameters that carries one flag, SearchKey; Currency sets
 * it on its id field with named-property syntax. Nothing in this class acts on the flag.
 */
using Garvifen.BusinessObjects;
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{

    [DataContract(Name = "ObjectsLogger", Namespace = "")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class ObjectLogger : Attribute
    {
        [DataMember]
        public bool SearchKey { get; set; }

        public ObjectLogger() { }

        public ObjectLogger(bool searchKey)
        {
            SearchKey = searchKey;
        }

    }
}
