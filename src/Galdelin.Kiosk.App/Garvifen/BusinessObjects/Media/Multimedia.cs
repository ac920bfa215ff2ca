/*
 * A media file on the server: its id and type, the catalog and file name it is stored under and
 * the MD5 of its content. Buttons, services, banners and survey answers carry it; the local content
 * record is built from it (catalog + "/" + name as the path, the MD5 as the hash), and LocalPath
 * is where the content downloader keeps the file.
 */
using System.IO;
using System.Runtime.Serialization;
using Galdelin.KioskConsts.PathData;

namespace Garvifen.BusinessObjects.Media
{
    [DataContract(Name = "Multimedia", Namespace = "")]
    public class Multimedia
    {
        [DataMember]
        public decimal MultimediaId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public decimal MultimediaTypeId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string MultimediaCatalog { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string MultimediaName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string MultimediaMd5 { get; set; }

        public string LocalPath => Path.Combine(PathHelper.ContentPath, MultimediaCatalog ?? string.Empty, MultimediaName ?? string.Empty);

        public override string ToString() => $"{MultimediaId}: {MultimediaCatalog}/{MultimediaName}";
    }
}
