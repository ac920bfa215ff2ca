/*
 * Marks a repository method whose result may be cached for the given time. DeepCacheable also
 * covers the objects the result holds. The marks carry the duration only; the methods run as
 * written on every call.
 */
namespace CacheManager;

public enum CacheUnit
{
    Seconds,
    Minutes,
    Hours,
    Days
}

[AttributeUsage(AttributeTargets.Method)]
public class CacheableAttribute : Attribute
{
    public int Duration { get; }

    public CacheUnit Unit { get; }

    public CacheableAttribute(int duration, CacheUnit unit)
    {
        Duration = duration;
        Unit = unit;
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class DeepCacheableAttribute : CacheableAttribute
{
    public DeepCacheableAttribute(int duration, CacheUnit unit) : base(duration, unit)
    {
    }
}
