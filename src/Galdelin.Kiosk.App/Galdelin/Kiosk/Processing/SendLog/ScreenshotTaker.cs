/*
 * A picture of the kiosk's screen as JPEG bytes, for the logs the processing server asks for:
 * ImageMagick's `import` reads the X display's root window (DISPLAY).
 */
using System.Diagnostics;

namespace Galdelin.Kiosk.Processing.SendLog;

public static class ScreenshotTaker
{
    public static async Task<byte[]> GetScreenshotDataAsync(CancellationToken token = default)
    {
        var startInfo = new ProcessStartInfo("import") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { "-window", "root", "jpeg:-" })
            startInfo.ArgumentList.Add(argument);

        using var process = Process.Start(startInfo)!;
        using var image = new MemoryStream();
        var error = process.StandardError.ReadToEndAsync(token);
        await process.StandardOutput.BaseStream.CopyToAsync(image, token);
        await process.WaitForExitAsync(token);
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"import exited with {process.ExitCode}: {await error}");

        return image.ToArray();
    }
}
