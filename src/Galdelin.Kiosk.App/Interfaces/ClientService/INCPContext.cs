/*
 * Mutable context with an optional int id, a client message, a result string and a read-only
 * active flag.
 */
namespace Interfaces.ClientService
{
    public interface INCPContext
    {
        int? NCPId { get; set; }
        string ClientMessage { get; set; }
        string DataResult { get; set; }
        bool IsContextActive { get; }
    }
}
