/*
 * Marks view model classes for timeout handling. Each constructor sets at most one of Enabled or
 * Timeout and leaves the other null.
 */
namespace Galdelin.Kiosk.App.Infrastructure.Timeout;

[AttributeUsage(AttributeTargets.Class)]
public class TimeoutableAttribute : Attribute
{
    public TimeoutableAttribute()
    {
    }

    public TimeoutableAttribute(bool enabled)
    {
        Enabled = enabled;
    }

    public TimeoutableAttribute(int seconds)
    {
        Timeout = TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// Null means not specified. Only an explicit false turns timeout handling off.
    /// </summary>
    public bool? Enabled { get; }

    public TimeSpan? Timeout { get; }
}
