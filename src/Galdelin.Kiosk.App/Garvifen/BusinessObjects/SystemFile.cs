/*
 * Describes a stored system file: id, name, path, MD5 string, the associated user and a creation
 * date, all serialized under their private field names. Files compare and test equal by id,
 * ToString gives the name, and Copy makes a shallow clone.
 */
using System;

namespace Garvifen.BusinessObjects
{
    [System.Runtime.Serialization.DataContract(Name = "SystemFile", Namespace = "")]
    public class SystemFile: IComparable
    {
        [System.Runtime.Serialization.DataMember]
        private decimal? sysFileId;
        [System.Runtime.Serialization.DataMember]
        private string sysFileName;
        [System.Runtime.Serialization.DataMember]
        private string sysFilePath;
        [System.Runtime.Serialization.DataMember]
        private string sysFileMd5;
        [System.Runtime.Serialization.DataMember]
        private User.User user;
        [System.Runtime.Serialization.DataMember]
        private DateTime? creationDate;

        public SystemFile()
        {
        }

        /// <summary>
        /// Assigns all six fields as given; nothing is validated.
        /// </summary>
        public SystemFile(decimal? sysFileId, string sysFileName, string sysFilePath, string sysFileMd5, User.User user, DateTime? creationDate)
        {
            this.sysFileName = sysFileName;
            this.sysFileId = sysFileId;
            this.sysFilePath = sysFilePath;
            this.sysFileMd5 = sysFileMd5;
            this.user = user;
            this.creationDate = creationDate;
        }

        public override string ToString()
        {
            return this.SysFileName;
        }

        /// <summary>
        /// A file without an id sorts before one with an id, and two without ids compare equal; otherwise ids compare
        /// numerically, so 3 sorts before 10. Any argument that is not a SystemFile, null included,
        /// throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is SystemFile)
            {
                SystemFile c = obj as SystemFile;
                if (!this.sysFileId.HasValue || !c.SysFileId.HasValue)
                    return this.sysFileId.HasValue.CompareTo(c.SysFileId.HasValue);

                return sysFileId.Value.CompareTo(c.SysFileId);
            }
            else
                throw new ArgumentException("Object is not a SystemFile");
        }

        public override int GetHashCode()
        {
            return this.sysFileId.HasValue ? this.sysFileId.Value.GetHashCode() : 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            SystemFile c = obj as SystemFile;
            if (c == null) return false;
            // Nullable comparison: two files that both lack an id are equal, and a file with an id
            // never equals one without.
            return this.sysFileId == c.SysFileId;
        }

        public SystemFile Copy()
        {
            // MemberwiseClone is shallow: the copy shares the same User instance, while the
            // strings, id and date are values or immutable.
            return MemberwiseClone() as SystemFile;
        }

        public string SysFileName
        {
            get { return sysFileName; }
            set { sysFileName = value; }
        }

        public decimal? SysFileId
        {
            get { return sysFileId; }
            set { sysFileId = value; }
        }

        public string SysFilePath
        {
            get { return sysFilePath; }
            set { sysFilePath = value; }
        }

        public string SysFileMd5
        {
            get { return sysFileMd5; }
            set { sysFileMd5 = value; }
        }

        public User.User User
        {
            get { return user; }
            set { user = value; }
        }

        public DateTime? CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }
    }
}
