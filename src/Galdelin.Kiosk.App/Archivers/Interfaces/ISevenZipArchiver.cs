/*
 * Packs one file into a 7-Zip archive in memory, for the logs the processing server asks for.
 */
namespace Archivers.Interfaces;

public interface ISevenZipArchiver
{
    /// <summary>
    /// Returns the archive's file name (the file's name with ".7z" added) and its bytes.
    /// </summary>
    Task<(string, byte[])> CompressAsync(string fileName, byte[] content, CancellationToken token = default);
}
