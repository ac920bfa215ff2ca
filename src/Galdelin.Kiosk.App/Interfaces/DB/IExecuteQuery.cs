/*
 * Runs a query text that the processing server sends against the local database: a select that
 * returns its rows as text, or any other statement that returns the affected row count.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Interfaces.DB
{
    public interface IExecuteQuery
    {
        Task<int> ExecuteOtherQueryAsync(string queryText, CancellationToken token = default);
        Task<string> ExecuteSelectQueryAsync(string queryText, CancellationToken token = default);
    }
}
