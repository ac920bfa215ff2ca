/*
 * Represents one node of a device hierarchy: TreeId identifies the node, ParentTreeId points to
 * its parent and is null when there is none, and DeviceId optionally links the node to a device.
 * The node prints as its name and is ordered and compared by TreeId alone.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "DeviceTree", Namespace = "")]
    public class DeviceTree
    {
        public DeviceTree() : base() { }

        public DeviceTree(decimal treeId, decimal? parentTreeId, string name, decimal typeId, decimal? deviceId) : this()
        {
            TreeId = treeId;
            ParentTreeId = parentTreeId;
            Name = name;
            TypeId = typeId;
            DeviceId = deviceId;
        }

        public override string ToString() => Name;

        /// <summary>
        /// Orders by TreeId; a null or non-DeviceTree argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is DeviceTree c)
                return TreeId.CompareTo(c.TreeId);

            throw new System.ArgumentException("Object is not a DeviceTree");
        }

        /// <summary>
        /// Hashes TreeId alone, consistent with Equals.
        /// </summary>
        public override int GetHashCode() => TreeId.GetHashCode();

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var c = obj as DeviceTree;

            if (c == null)
                return false;

            return TreeId == c.TreeId;
        }

        [DataMember]
        public decimal TreeId { get; set; }

        [DataMember]
        public decimal? ParentTreeId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public decimal TypeId { get; set; }

        [DataMember]
        public decimal? DeviceId { get; set; }
    }
}
