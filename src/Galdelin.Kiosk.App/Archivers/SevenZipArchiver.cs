/*
 * ISevenZipArchiver over the 7-Zip program (`7z`, Debian's p7zip-full): the content is written to a
 * folder of its own under the temporary folder, packed with `7z a`, read back, and the folder is
 * removed.
 */
using System.Diagnostics;
using Archivers.Interfaces;

namespace Archivers;

public class SevenZipArchiver : ISevenZipArchiver
{
    public async Task<(string, byte[])> CompressAsync(string fileName, byte[] content, CancellationToken token = default)
    {
        var name = Path.GetFileName(fileName);
        var archiveName = name + ".7z";
        var folder = Directory.CreateTempSubdirectory("kiosk-7z-").FullName;
        try
        {
            await File.WriteAllBytesAsync(Path.Combine(folder, name), content, token);

            var startInfo = new ProcessStartInfo("7z") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { "a", "-t7z", "-bd", "-y", archiveName, name })
                startInfo.ArgumentList.Add(argument);

            using var process = Process.Start(startInfo)!;
            var output = process.StandardOutput.ReadToEndAsync(token);
            var error = process.StandardError.ReadToEndAsync(token);
            await process.WaitForExitAsync(token);
            if (process.ExitCode != 0)
                throw new InvalidOperationException($"7z exited with {process.ExitCode}: {await error}{await output}");

            return (archiveName, await File.ReadAllBytesAsync(Path.Combine(folder, archiveName), token));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
