/*
 * Reads the module's name and version from its own assembly once, in static initialisers, for
 * display.
 */
using System.Reflection;

namespace CashDesk.Bridge;

/// <summary>Identity of the module.</summary>
public static class ModuleInfo
{
    private static readonly Assembly Assembly = typeof(ModuleInfo).Assembly;

    /// <summary>Assembly name of the module.</summary>
    public static string Name { get; } = Assembly.GetName().Name ?? "CashDesk.Bridge";

    /// <summary>Version of the module.</summary>
    public static string Version { get; } = ReadVersion();

    /// <summary><see cref="Name"/> and <see cref="Version"/> joined for a title.</summary>
    public static string NameWithVersion => Name + " " + Version;

    /// <summary>Informational version without its build metadata, otherwise the three-part assembly version.</summary>
    private static string ReadVersion()
    {
        string? informational = Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Build metadata follows a '+', so "1.2.3+abc" yields "1.2.3". A string without '+' is
            // returned whole.
            return informational.Split('+')[0];
        }

        // ToString(3) keeps major, minor and build and drops the revision. With no version at all
        // the result is "0.0.0".
        return Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
    }
}
