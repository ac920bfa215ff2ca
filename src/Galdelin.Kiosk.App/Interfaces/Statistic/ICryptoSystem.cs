/*
 * Turns a string into a hash string for statistics.
 */
namespace Interfaces.Statistic
{
    public interface ICryptoSystem
    {
        string GetMD5Hash(string str);
    }
}
