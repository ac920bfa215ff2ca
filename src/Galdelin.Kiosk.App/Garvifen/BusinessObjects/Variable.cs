/*
 * Holds one named value with a type tag and optional display hints, and is serialized with
 * DataContractSerializer as "Variable" in an empty namespace. The private fields are the data
 * members, so their names become the element names, and the properties only wrap them. Null hints
 * are left out of the output.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "Variable", Namespace = "")]    
    public class Variable
    {
        /// <summary>
        /// Deserialization runs no constructor or field initializer. A name missing from the
        /// payload therefore stays null rather than string.Empty.
        /// </summary>
        [DataMember]
        string name;
        /// <summary>
        /// Typed object, so the runtime type of Value must be one the serializer can resolve, or
        /// serialization fails.
        /// </summary>
        [DataMember]
        object value;
        [DataMember]
        Galdelin.Kiosk.Data.Enums.VariableType varType;
        [DataMember(EmitDefaultValue = false)]
        int? _sortOrder = null;
        [DataMember(EmitDefaultValue = false)]
        string _keyDislayValue = null;
        [DataMember(EmitDefaultValue = false)]
        int? _uid = null;

        [DataMember(EmitDefaultValue = false)]
        bool? _showOnlyOnFullDetails = null;

        public Variable()
        {
            this.name = string.Empty;
            this.value = null;
            this.varType = 0;
        }

        public Variable(string name)
        {
            this.name = name;
            this.value = null;
            this.varType = 0;
        }

        public Variable(string name, object value, Galdelin.Kiosk.Data.Enums.VariableType varType)
        {
            this.name = name;
            this.value = value;
            this.varType = varType;
        }
        
        public Variable(string name, object value, Galdelin.Kiosk.Data.Enums.VariableType varType, int? sortOrder = null, string keyDislayValue = null, int? uid = null, bool? showOnlyOnFullDetails = null)
        {
            this.name = name;
            this.value = value;
            this.varType = varType;
            _sortOrder = sortOrder;
            _keyDislayValue = keyDislayValue;
            _uid = uid;
            _showOnlyOnFullDetails = showOnlyOnFullDetails;
        }

        /// <summary>
        /// Copies only Name, Value and VarType, and the hints stay null. Value keeps the same
        /// reference. A null var throws NullReferenceException.
        /// </summary>
        public Variable(Variable var, string name = null)
            : this(name ?? var.Name, var.Value, var.VarType)
        {
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public Galdelin.Kiosk.Data.Enums.VariableType VarType
        {
            get { return this.varType; }
            set { this.varType = value; }
        }

        public int? SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public string KeyDislayValue
        {
            get { return _keyDislayValue; }
            set { _keyDislayValue = value; }
        }
        
        public int? Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public bool? ShowOnlyOnFullDetails
        {
            get { return _showOnlyOnFullDetails; }
            set { _showOnlyOnFullDetails = value; }
        }

        /// <summary>
        /// True for any non-null Value, including an empty string or a boxed 0.
        /// </summary>
        public bool HasValue
        {
            get { return Value != null; }
        }

        public override string ToString()
        {
            return $"{Name} : {Value} ({VarType})";
        }
    }
}
