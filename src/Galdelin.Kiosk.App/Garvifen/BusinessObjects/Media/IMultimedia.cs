/*
 * Describes a media item by catalog, name, id, type and MD5. Exists, IsMd5Valid, LocalPath and Url
 * are get-only, so callers read them but cannot assign them through this interface.
 */
namespace Garvifen.BusinessObjects.Media
{
    public interface IMultimedia
    {
        string ErrorMessage { get; set; }
        bool Exists { get; }
        string FtpUrl { get; set; }
        bool IsMd5Valid { get; }
        string LocalPath { get; }
        string MultimediaCatalog { get; set; }
        decimal MultimediaId { get; set; }
        string MultimediaMd5 { get; set; }
        string MultimediaName { get; set; }
        decimal MultimediaTypeId { get; set; }
        string Url { get; }
        int GetHashCode();
        string ToString();
    }
}
