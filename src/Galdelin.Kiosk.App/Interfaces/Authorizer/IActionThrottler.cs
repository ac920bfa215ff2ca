/*
 * Records actions per key and reports availability; maxActionCountValue defaults to 3.
 */
namespace Interfaces.Authorizer;

public interface IActionThrottler
{
    void AddActionToHistory(string actionKey, int? maxActionCountValue = 3);
    bool IsActionAvailable(string actionKey);
}
