/*
 * Read-only service parameter with a string or nullable number value; InnerParameters can nest
 * further parameters, forming a tree.
 */
namespace Interfaces.ClientService.Data
{
    public interface IServiceParameter
    {
        int ParameterId { get; }
        int Type { get; }
        string Name { get; }
        string StringValue { get; }
        bool IsImage { get; }
        decimal? NumberValue { get; }
        bool IsComplex { get; }
        List<IServiceParameter> InnerParameters { get; }
    }
}
