/*
 * Runs command lines in the system shell (bash -c on Linux, cmd /c on Windows) and returns what
 * they wrote to stdout and stderr. The sudo variants pipe the given password to `sudo -S` on
 * stdin. The *AndLog variants also write the command and its output to the log. With
 * throwOnError a non-zero exit code throws; cancelling kills the process tree.
 */
using System.Diagnostics;
using System.Text;

namespace Galdelin.Kiosk.Utilities;

public static class CmdCommand
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(typeof(CmdCommand));

    public static async Task<(string StdOut, string StdErr)> RunCmdCommandAsync(string command, bool throwOnError = false, CancellationToken token = default)
    {
        var result = await RunProcessAsync(ShellStartInfo(command), null, null, token).ConfigureAwait(false);
        if (throwOnError && result.ExitCode != 0)
            throw new InvalidOperationException($"'{command}' exited with code {result.ExitCode}: {result.StdErr.Trim()}");
        return (result.StdOut, result.StdErr);
    }

    /// <summary>
    /// Hands every line the command writes, stdout and stderr alike, to onLine as it arrives.
    /// </summary>
    public static async Task<(string StdOut, string StdErr)> RunCmdCommandAsync(string command, Action<string> onLine, CancellationToken token = default)
    {
        var result = await RunProcessAsync(ShellStartInfo(command), null, onLine, token).ConfigureAwait(false);
        return (result.StdOut, result.StdErr);
    }

    public static async Task<(string StdOut, string StdErr)> RunCmdCommandAndLogAsync(string command, bool throwOnError = false, CancellationToken token = default)
    {
        Logger.Information("Run: {Command}", command);
        var result = await RunCmdCommandAsync(command, throwOnError, token).ConfigureAwait(false);
        LogOutput(result.StdOut, result.StdErr);
        return result;
    }

    public static async Task<(string StdOut, string StdErr)> RunSudoWithPipeAsync(string command, string password, CancellationToken token = default)
    {
        var result = await RunProcessAsync(SudoStartInfo(command), password + "\n", null, token).ConfigureAwait(false);
        return (result.StdOut, result.StdErr);
    }

    public static async Task<(string StdOut, string StdErr)> RunSudoWithPipeAndLogAsync(string command, string password, CancellationToken token = default)
    {
        Logger.Information("Run sudo: {Command}", command);
        var result = await RunSudoWithPipeAsync(command, password, token).ConfigureAwait(false);
        LogOutput(result.StdOut, result.StdErr);
        return result;
    }

    /// <summary>
    /// Makes the file executable (chmod +x through sudo); Windows has no such bit, so nothing runs.
    /// </summary>
    public static Task ChmodExecutableAsync(string path, string password, CancellationToken token = default)
    {
        if (OperatingSystem.IsWindows())
            return Task.CompletedTask;
        return RunSudoWithPipeAndLogAsync($"chmod +x \"{path}\"", password, token);
    }

    internal static ProcessStartInfo ShellStartInfo(string command)
    {
        var startInfo = OperatingSystem.IsWindows() ? new ProcessStartInfo("cmd.exe") : new ProcessStartInfo("/bin/bash");
        startInfo.ArgumentList.Add(OperatingSystem.IsWindows() ? "/c" : "-c");
        startInfo.ArgumentList.Add(command);
        return startInfo;
    }

    /// <summary>
    /// sudo reads the password from stdin (-S) with an empty prompt, and runs the line in bash so
    /// that pipes and redirections in it work as root. Windows has no sudo: the shell runs it.
    /// </summary>
    internal static ProcessStartInfo SudoStartInfo(string command)
    {
        if (OperatingSystem.IsWindows())
            return ShellStartInfo(command);
        var startInfo = new ProcessStartInfo("sudo");
        foreach (var argument in new[] { "-S", "-p", "", "bash", "-c", command })
            startInfo.ArgumentList.Add(argument);
        return startInfo;
    }

    internal static async Task<(int ExitCode, string StdOut, string StdErr)> RunProcessAsync(
        ProcessStartInfo startInfo, string? input, Action<string>? onLine, CancellationToken token)
    {
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.RedirectStandardInput = input != null;

        var stdOut = new StringBuilder();
        var stdErr = new StringBuilder();
        using var process = new Process { StartInfo = startInfo };
        process.OutputDataReceived += (_, e) => Collect(stdOut, e.Data, onLine);
        process.ErrorDataReceived += (_, e) => Collect(stdErr, e.Data, onLine);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        if (input != null)
        {
            try
            {
                await process.StandardInput.WriteAsync(input).ConfigureAwait(false);
                process.StandardInput.Close();
            }
            catch (IOException)
            {
                // The command ended without reading its input.
            }
        }

        try
        {
            await process.WaitForExitAsync(token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
            throw;
        }

        // Waits until both redirected streams are read to their end.
        process.WaitForExit();
        lock (stdOut) lock (stdErr)
            return (process.ExitCode, stdOut.ToString(), stdErr.ToString());
    }

    private static void Collect(StringBuilder buffer, string? line, Action<string>? onLine)
    {
        if (line is null)
            return;
        lock (buffer)
            buffer.AppendLine(line);
        onLine?.Invoke(line);
    }

    private static void LogOutput(string stdOut, string stdErr)
    {
        if (!string.IsNullOrWhiteSpace(stdOut)) Logger.Information("StdOut: {Out}", stdOut.Trim());
        if (!string.IsNullOrWhiteSpace(stdErr)) Logger.Warning("StdErr: {Err}", stdErr.Trim());
    }
}
