/*
 * Runs command lines in bash (Linux) and returns their output: the async readers give stdout, or
 * stdout and stderr; RunCommand and RunSudoCommand block and also say whether the exit code was 0.
 * RunSudoCommand pipes the password to `sudo -S`.
 */
namespace Galdelin.Kiosk.Utilities.Common;

public static class BashHelper
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(typeof(BashHelper));

    public static async Task<string> BashGetOutputAsync(string command, CancellationToken token = default)
    {
        var result = await CmdCommand.RunProcessAsync(CmdCommand.ShellStartInfo(command), null, null, token).ConfigureAwait(false);
        return result.StdOut;
    }

    public static async Task<(string Output, string Error)> BashGetAllOutputAsync(string command, CancellationToken token = default)
    {
        var result = await CmdCommand.RunProcessAsync(CmdCommand.ShellStartInfo(command), null, null, token).ConfigureAwait(false);
        return (result.StdOut, result.StdErr);
    }

    /// <summary>
    /// True when the command exited with code 0; its output is logged.
    /// </summary>
    public static bool RunCommand(string command)
    {
        var (exitCode, output, error) = CmdCommand.RunProcessAsync(CmdCommand.ShellStartInfo(command), null, null, CancellationToken.None)
            .GetAwaiter().GetResult();
        Logger.Information("{Command} => {ExitCode} {Output} {Error}", command, exitCode, output.Trim(), error.Trim());
        return exitCode == 0;
    }

    public static (bool Success, string Output, string Error) RunSudoCommand(string command, string password)
    {
        var (exitCode, output, error) = CmdCommand.RunProcessAsync(CmdCommand.SudoStartInfo(command), password + "\n", null, CancellationToken.None)
            .GetAwaiter().GetResult();
        return (exitCode == 0, output, error);
    }
}
