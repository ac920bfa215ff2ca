/*
 * Exposes a read-only Id. Because T is declared out, an IIdentifier<string> can be used as an
 * IIdentifier<object>.
 */
namespace Garvifen.BusinessObjects
{
    public interface IIdentifier<out T>
    {
        T Id { get; }
    }
}
