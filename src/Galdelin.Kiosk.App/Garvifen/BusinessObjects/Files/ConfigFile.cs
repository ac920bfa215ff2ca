/*
 * A snapshot of a settings file sent to the server: name and extension, the raw bytes, what
 * caused the upload and when the snapshot was taken.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Files
{
    [DataContract(Name = "ConfigFile", Namespace = "")]
    public class ConfigFile
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileExtension { get; set; }

        [DataMember]
        public byte[] FileData { get; set; }

        [DataMember]
        public FileChangeSource FileChangeSource { get; set; }

        [DataMember]
        public DateTime SnapshotDateTime { get; set; }
    }
}
