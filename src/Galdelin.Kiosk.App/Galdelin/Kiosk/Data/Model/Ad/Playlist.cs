/*
 * Maps the Playlist table: one file of the advertisement play list, how long an image shows and
 * its place in the order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Ad;

public class Playlist
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int Id { get; set; }

    public string? FileName { get; set; }

    public int? ImageDisplayDuration { get; set; }

    public long? SortOrder { get; set; }
}
