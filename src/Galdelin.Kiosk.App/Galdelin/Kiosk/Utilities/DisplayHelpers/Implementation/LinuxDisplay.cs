/*
 * Sets the resolution of a Linux X display by running xrandr and cvt through CmdCommand.
 * SetDisplayResolutionAsync picks the output: the given name, or else the primary or first
 * connected output from GetActiveOutput. It checks the name and the size, then looks for an
 * existing mode with FindFirstModeTokenForOutput and applies it. If no mode is found or applying
 * it fails, it builds a 60 Hz modeline with cvt, registers it with xrandr --newmode and --addmode,
 * and applies it. A command counts as successful only when its stderr is empty, and each failure
 * is logged and ends the call.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Utilities.DisplayHelpers.Implementation;

/// <summary>
/// Warning! Use this formula with caution as you are essentialy interracting with one of the sustems
/// used by Linux DE and Window Manager: xrandr.
/// </summary>
public class LinuxDisplay : IDisplay {
    private readonly ILogger<LinuxDisplay> _logger;

    public LinuxDisplay(ILogger<LinuxDisplay> logger) {
        _logger = logger;
    }

    public async Task SetDisplayResolutionAsync(uint width = 1920, uint height = 1080, uint? bitsPerPel = null, string? deviceName = null) {
        // An explicit deviceName is used as given, even an empty one, which the next check
        // rejects; only null triggers the xrandr lookup.
        var output = deviceName ?? await GetActiveOutput();
        if (string.IsNullOrEmpty(output)) {
            _logger.LogError("Не вдалося знайти активний дисплей.");
            return;
        }

        // Allows only letters, digits, underscores, dots and hyphens, e.g. "HDMI-1" or "eDP-1",
        // because the name is placed unquoted into the xrandr command lines below.
        if (!Regex.IsMatch(output, @"^[\w.\-]+$")) {
            _logger.LogError("Невірна назва дисплея.");
            return;
        }

        // A zero in either dimension is rejected before any command runs.
        if (width == 0 || height == 0) {
            _logger.LogWarning("Невірні параметри роздільної здатності.");
            return;
        }

        // The candidate list holds only the requested size.
        List<(uint width, uint height)> candidates = [];
        candidates.Add((width, height));

        // Make a single query to fetch all available modes
        var (xrandrOutput, xrandrErr) = await CmdCommand.RunCmdCommandAsync("xrandr --query");
        if (!string.IsNullOrEmpty(xrandrErr)) {
            _logger.LogWarning("xrandr --query stderr: " + xrandrErr);
        }

        foreach (var (w, h) in candidates) {
            var shortMode = $"{w}x{h}";

            // 1) First try to find a matching mode token in the collected xrandr output for the target output
            var modesForOutput = FindFirstModeTokenForOutput(xrandrOutput, output, w, h);
            // The token is the mode name exactly as xrandr lists it, so it may carry a suffix such
            // as "_60.00", and it is quoted in the command.
            if (!string.IsNullOrEmpty(modesForOutput)) {
                _logger.LogInformation($"Спроба встановити на {output} існуючий режим {modesForOutput}...");
                var (_, stdErr2) = await CmdCommand.RunCmdCommandAsync($"xrandr --output {output} --mode \"{modesForOutput}\"");
                // Empty stderr is taken as success; any stderr text counts as a failure and leads
                // on to the cvt path.
                if (string.IsNullOrEmpty(stdErr2)) {
                    _logger.LogInformation($"Успішно встановлено {modesForOutput} на {output}.");
                    return;
                }
                _logger.LogWarning("Спроба встановити " + modesForOutput + " повернула помилку: " + stdErr2);
                // refresh xrandr output in case of change
                (xrandrOutput, _) = await CmdCommand.RunCmdCommandAsync("xrandr --query");
            }

            // 2) Try to generate a Modeline via cvt and add it
            _logger.LogInformation($"Режим {shortMode} не знайдено для {output}. Спроба додати режим через cvt/xrandr...");
            // cvt is asked for a 60 Hz mode, and any stderr output ends the attempt.
            var (cvtOut, cvtErr) = await CmdCommand.RunCmdCommandAsync($"cvt {w} {h} 60");
            if (!string.IsNullOrEmpty(cvtErr)) {
                _logger.LogWarning("cvt stderr: " + cvtErr);
                _logger.LogWarning("Не вдалося згенерувати Modeline для " + shortMode + ".");
                return;
            }

            var modelineLine = cvtOut
                .Split('\n')
                .FirstOrDefault(l => l.Trim().StartsWith("Modeline"));
            if (string.IsNullOrEmpty(modelineLine)) {
                _logger.LogWarning("Не вдалося отримати Modeline для " + shortMode + " з cvt output.");
                return;
            }

            // Parsing Modeline: Modeline \"1920x1080_60.00\" 148.50 ...
            var afterKeyword = modelineLine["Modeline".Length..].Trim();
            var firstQuote = afterKeyword.IndexOf('"');
            var secondQuote = afterKeyword.IndexOf('"', firstQuote + 1);
            if (firstQuote < 0 || secondQuote < 0) {
                _logger.LogWarning("Невірний формат Modeline: " + modelineLine);
                return;
            }

            var name = afterKeyword.Substring(firstQuote + 1, secondQuote - firstQuote - 1);
            var numericParams = afterKeyword[(secondQuote + 1)..].Trim(); // everything after name

            // Creating a new mode
            var (_, newModeErr) = await CmdCommand.RunCmdCommandAsync($"xrandr --newmode \"{name}\" {numericParams}");
            if (!string.IsNullOrEmpty(newModeErr)) {
                _logger.LogWarning("xrandr --newmode stderr: " + newModeErr);
                // still try to proceed, but maybe mode already exists
            }

            // Add mode to output
            var (_, addModeErr) = await CmdCommand.RunCmdCommandAsync($"xrandr --addmode {output} \"{name}\"");
            // Unlike a --newmode error, a failure to attach the mode to the output is final,
            // because the mode cannot be selected on that output without it.
            if (!string.IsNullOrEmpty(addModeErr)) {
                _logger.LogWarning("xrandr --addmode stderr: " + addModeErr);
                _logger.LogWarning($"Не вдалося додати режим {name} до виходу {output}.");
                return;
            }

            // Apply the new mode
            var (_, applyModeErr) = await CmdCommand.RunCmdCommandAsync($"xrandr --output {output} --mode \"{name}\"");
            if (string.IsNullOrEmpty(applyModeErr)) {
                _logger.LogInformation($"Успішно додано і встановлено режим {name} на {output}.");
                return;
            }
            _logger.LogWarning("Помилка при встановленні нового режиму " + name + ": " + applyModeErr);
            return;
        }

        _logger.LogWarning("Не вдалося встановити жоден із заданих режимів.");
    }

    /// <summary>
    /// Find first matching mode token for given output in the provided xrandr output string.
    /// Returns null if not found or input invalid.
    /// </summary>
    private string? FindFirstModeTokenForOutput(string? xrandrOutput, string outputName, uint width, uint height) {
        // Returns null for empty input or a zero size, which sends the caller on to the cvt path.
        if (string.IsNullOrEmpty(xrandrOutput) || string.IsNullOrEmpty(outputName) || width == 0 || height == 0) {
            return null;
        }

        var lines = xrandrOutput.Split('\n');
        var foundOut = false;
        var block = new List<string>();

        // Finds the output's header, a line that starts with the name and a space and contains "
        // connected"; a " disconnected" line does not match because its "connected" is not
        // preceded by a space. It then collects the indented mode lines until the next unindented
        // line.
        for (var i = 0; i < lines.Length; i++) {
            var line = lines[i].TrimEnd('\r');
            if (!foundOut) {
                if (line.StartsWith(outputName + " ")
                    && line.Contains(" connected")) {
                    foundOut = true;
                }
                continue;
            }

            // after found
            if (!line.StartsWith(" ") && !line.StartsWith("\t")) {
                break;
            }

            block.Add(line.Trim());
        }

        var mode = $"{width}x{height}";
        // If the output's block is empty because the output is absent, disconnected or lists no
        // modes, every line of the whole xrandr text is searched instead.
        var candidates = block.Count > 0 ? block : lines.Select(l => l.Trim());

        foreach (var l in candidates) {
            // Divide by spaces, take only the first token (mode), but also remove trailing markers
            var tokens = Regex.Split(l, @"\s+").Where(t => !string.IsNullOrWhiteSpace(t));
            foreach (var t in tokens) {
                var clean = t.Trim();
                // Remove possible star symbols or other markers
                clean = Regex.Replace(clean, @"[^\w\.\-:]+$", string.Empty); // remove trailing garbage
                if (clean.StartsWith(mode, StringComparison.Ordinal)) {
                    return clean;
                }
            }
        }

        return null;
    }

    private async Task<string?> GetActiveOutput() {
        var (xrandrOutput, _) = await CmdCommand.RunCmdCommandAsync("xrandr --query");
        var outputLines = xrandrOutput.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in outputLines) {
            // The primary output is preferred; the first token of its line is its name, e.g.
            // "HDMI-1" in "HDMI-1 connected primary 1920x1080+0+0".
            if (line.Contains(" connected primary")) {
                return line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
            }
        }
        // Without a primary, the first connected output is used. If there is none the result is
        // null, which the caller logs before stopping.
        foreach (var line in outputLines) {
            if (line.Contains(" connected")) {
                return line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
            }
        }

        return null;
    }
}
