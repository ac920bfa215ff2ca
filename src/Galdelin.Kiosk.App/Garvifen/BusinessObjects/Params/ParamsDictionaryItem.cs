/*
 * A system parameter dictionary entry together with its group: id, name, description, show type,
 * query text, group id, optional parent group and group name. Equality, hashing and ordering all
 * use SystemParamDictId alone, and ToString gives the name.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Params
{
    [DataContract(Name = "ParamsDictionaryItem", Namespace = "")]
    public class ParamsDictionaryItem : IComparable
    {
        [DataMember]
        public decimal SystemParamDictId { get; set; }

        [DataMember]
        public string SystemParamDictName { get; set; }

        [DataMember]
        public string SystemParamDictDesc { get; set; }

        /// <summary>
        /// The value is stored as given; no range is checked.
        /// </summary>
        [DataMember]
        public int ShowType { get; set; }

        [DataMember]
        public string SqlQuery { get; set; }

        [DataMember]
        public decimal SystemParamGroupId { get; set; }

        /// <summary>
        /// May be null; nothing here checks it against SystemParamGroupId.
        /// </summary>
        [DataMember]
        public decimal? ParentSystemParamGroupId { get; set; }

        [DataMember]
        public string SystemParamGroupName { get; set; }

        public ParamsDictionaryItem()
        {
        }

        public ParamsDictionaryItem(decimal SystemParamDictId,
                                    string SystemParamDictName,
                                    string SystemParamDictDesc,
                                    int ShowType,
                                    string SqlQuery,
                                    decimal SystemParamGroupId,
                                    decimal? ParentSystemParamGroupId,
                                    string SystemParamGroupName)
        {
            // The parameters share the property names, so this. is needed to assign the properties
            // rather than the parameters themselves.
            this.SystemParamDictId = SystemParamDictId;
            this.SystemParamDictName = SystemParamDictName;
            this.SystemParamDictDesc = SystemParamDictDesc;
            this.ShowType = ShowType;
            this.SqlQuery = SqlQuery;
            this.SystemParamGroupId = SystemParamGroupId;
            this.ParentSystemParamGroupId = ParentSystemParamGroupId;
            this.SystemParamGroupName = SystemParamGroupName;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {

            if (obj is ParamsDictionaryItem)
            {
                ParamsDictionaryItem item = obj as ParamsDictionaryItem;
                // Entries sort by ascending SystemParamDictId. Another type or null throws
                // ArgumentException.
                return this.SystemParamDictId.CompareTo(item.SystemParamDictId);
            }
            throw new ArgumentException("Object is not a ParamsItem");
        }

        #endregion
        public override string ToString()
        {
            return this.SystemParamDictName;
        }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null)
            {
                return false;
            }
            ParamsDictionaryItem p = obj as ParamsDictionaryItem;
            if (p == null)
            {
                return false;
            }
            // Decimal equality is numeric, so ids 1.0 and 1.00 are equal. Names and group data are
            // ignored.
            return this.SystemParamDictId == p.SystemParamDictId;
        }

        public override int GetHashCode()
        {
            // decimal hashing agrees with numeric equality, so 1.0 and 1.00 also hash alike.
            return SystemParamDictId.GetHashCode();
        }
    }
}
