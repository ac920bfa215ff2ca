/*
 * Holds a name, a file name and a hash string for one image.
 */
namespace LocalStorage.StorageMembers.BaseMember
{
    public class ImageInfo
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string FileHash { get; set; }
    }
}
