/*
 * Object that can be told to refresh through Update.
 */
namespace Interfaces.UI.Interfaces
{
    public interface IUpdatable
    {
        void Update();
    }
}
