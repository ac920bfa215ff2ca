/*
 * Describes one advertising file in a playlist, with an optional display duration and sort
 * position.
 */
namespace Garvifen.BusinessObjects.PlayList
{
    /// <summary>
    /// Описывает объект файла рекламы для проигрывания
    /// </summary>
    public class PlayListItem
    {
        public int PlayListId { get; set; }
        public string? FileName { get; set; }
        public int? ImageDisplayDuration { get; set; }
        public int? SortOrder { get; set; }
    }
}
